using System;

namespace HelperLibrary
{
    /// <summary>
    /// ProgramException merupakan pengembangan dari object Exception di .NET
    /// Dikembangkan dengan tujuan supaya output Message tidak bergantung dari Framework yg digunakan
    /// dan secara default implementasi ProgramException akan berbau memanfaatkan InnerException
    /// </summary>
    public class ProgramException : Exception
    {
        /// <summary>
        /// Message
        /// </summary>
        protected string message = null;
        /// <summary>
        /// Exception di dalam Exception
        /// </summary>
        protected Exception innerException = null;
        /// <summary>
        /// Buat object Exception kosong
        /// </summary>
        public ProgramException()
        {
        }
        /// <summary>
        /// Buat Exception dengan isi pesan
        /// </summary>
        /// <param name="message"></param>
        public ProgramException(string message)
        {
            // The message is held in a separate field and returned by the Message override, so the
            // base Exception message is not used.
            this.message = message;
        }
        /// <summary>
        /// Buat Exception dengan isi pesan dan Exception nested
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public ProgramException(string message, Exception innerException)
            : base(message, innerException)
        {
            this.message = message;
            // InnerException is hidden with new; the base property is set too, so code holding the
            // object as a plain Exception reads the same cause.
            this.innerException = innerException;
        }
        /// <summary>
        /// Exception di dalam Exception
        /// </summary>
        public new Exception InnerException { get { return this.innerException; } }
        /// <summary>
        /// Pesan Exception, jika di Framework pesan Exception bisa berubah jika terdapat nested Exception
        /// </summary>
        public override string Message { get { return this.message; } }
    }
}
