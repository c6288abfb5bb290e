using System;

namespace HelperLibrary
{
    public class ErrorProviderEventArgs : EventArgs
    {
        public string Message;

        /// <summary>
        /// A null Message is sent when the text is valid, which lets listeners clear a shown error.
        /// </summary>
        public ErrorProviderEventArgs(string Message)
        {
            this.Message = Message;
        }
    }
}
