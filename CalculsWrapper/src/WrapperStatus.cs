namespace DalsaNo
{
    /// <summary>
    /// The code a solver call answered; 0 means success. The message is the wrapper's text for the
    /// code.
    /// </summary>
    public class WrapperStatus
    {
        private int code;

        public WrapperStatus()
        {
        }

        public WrapperStatus(int code)
        {
            this.code = code;
        }

        public int GetCode()
        {
            return code;
        }

        public string GetMessage()
        {
            return CalculsWrapper.GetErrorFromStatusCode(code);
        }
    }
}
