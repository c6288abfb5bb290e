using System;

namespace HelperLibrary
{
    /// <summary>
    /// Handles the error message of a control, e.g. AdvTextBox.ErrorProviderMessage.
    /// </summary>
    public delegate void ErrorProviderHandler(object sender, ErrorProviderEventArgs e);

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
