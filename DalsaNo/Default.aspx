<%@ Page Language="C#" Inherits="DalsaNo.Default" %>
<!DOCTYPE html>
<html>
<head>
    <title>Simulator</title>
    <%= DalsaNo.Global.EmsSession.JavascriptBundleFile() %>
    <%= DalsaNo.Global.EmsSession.OtherJavascriptFiles() %>
</head>
<body>
    <%= DalsaNo.Global.EmsSession.SignInMenuHTML() %>
    <%= DalsaNo.Global.EmsSession.LoginDialogHTML() %>
</body>
</html>
