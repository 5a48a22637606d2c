<%@ Page Language="C#" Inherits="DalsaNo.Metering" %>
<!DOCTYPE html>
<html>
<head>
    <title>Metering</title>
    <%= DalsaNo.Metering.AddScripts() %>
</head>
<body>
</body>
</html>
