using System;
using System.Text;

namespace HelperLibrary
{
    public class AdvMessageBox
    {
        /// <summary>
        /// Returns the type, Message and StackTrace of the exception, then of each InnerException
        /// in turn.
        /// </summary>
        public static string PrintExceptionRec(Exception ex)
        {
            StringBuilder text = new StringBuilder();
            while (ex != null)
            {
                text.AppendLine(ex.GetType().FullName + ": " + ex.Message);
                text.AppendLine(ex.StackTrace);
                // ProgramException hides InnerException with new, so its own one is read.
                ex = ex is ProgramException ? ((ProgramException)ex).InnerException : ex.InnerException;
            }
            return text.ToString();
        }
    }
}
