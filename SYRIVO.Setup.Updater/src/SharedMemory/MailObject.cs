using System;

namespace SYRIVO.Setup.Helper.SharedMemory
{
    /// <summary>
    /// A mail put into a <see cref="ProcessMailBox"/>: the content and the mailbox the receiver
    /// answers to. Obj must be serializable.
    /// </summary>
    [Serializable]
    public class MailObject
    {
        public MailObject(object obj, string replyMailBoxName, string replyFileName)
        {
            this.Obj = obj;
            this.ReplyMailBoxName = replyMailBoxName;
            this.ReplyFileName = replyFileName;
        }

        /// <summary>
        /// Gets the content of the mail.
        /// </summary>
        public object Obj { get; private set; }

        /// <summary>
        /// Gets the name of the mailbox the answer goes to.
        /// </summary>
        public string ReplyMailBoxName { get; private set; }

        /// <summary>
        /// Gets the file of the mailbox the answer goes to.
        /// </summary>
        public string ReplyFileName { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} (reply to {1})", this.Obj, this.ReplyMailBoxName);
        }
    }
}
