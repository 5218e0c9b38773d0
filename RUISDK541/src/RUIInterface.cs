/*
 * Declares the SDK's shared types: an abstract handler that subclasses implement to receive a
 * message with width, height and position, two copyable value structs for exception reports and
 * name/value pairs, and an exception type that carries only a message.
 */
using System;
using System.Xml.Serialization;

namespace RUISDK_5_4_1
{
	public abstract class RUIReachOutHandler
	{
		/// <summary>
		/// Width and height arrive as strings while position is an int, and subclasses must
		/// implement all three abstract members.
		/// </summary>
		public abstract void Handle(string width, string height, int position, string message);
        public abstract void Close();
        public abstract int GetReadyForNext();

        public RUIReachOutHandler()
        {
        }

        /// <summary>
        /// The finalizer does nothing, so releasing resources depends on Close being called.
        /// </summary>
        ~RUIReachOutHandler()
        {
        }
	}

    #region Exception Event

    public struct RUIExceptionEvent
    {
        public string className;
        public string methodName;
        public string exceptionMessage;
        public string stackTrace;

        public RUIExceptionEvent(string className, string methodName, string exceptionMessage, string stackTrace)
        {
            this.className = className;
            this.methodName = methodName;
            this.exceptionMessage = exceptionMessage;
            this.stackTrace = stackTrace;
        }

        /// <summary>
        /// Copies field by field, which gives the same result as plain struct assignment because
        /// the struct holds only these four strings.
        /// </summary>
        public RUIExceptionEvent(RUIExceptionEvent o)
        {
            this.className = o.className;
            this.methodName = o.methodName;
            this.exceptionMessage = o.exceptionMessage;
            this.stackTrace = o.stackTrace;
        }
    }

    #endregion

    #region AddToSessionData config

    public struct RUINameValuePair
	{
		public string name;
        public string value;

        public RUINameValuePair(string name, string value)
		{
			this.name = name;
            this.value = value;
        }

        public RUINameValuePair(RUINameValuePair o)
		{
			this.name = o.name;
            this.value = o.value;
        }
    }

    #endregion

    #region RUISDKCreationException

    /// <summary>
    /// Marks the exception as serializable, and its one constructor just hands the message to the
    /// base Exception.
    /// </summary>
    [SerializableAttribute]
    public class RUISDKCreationException : System.Exception
    {
        public RUISDKCreationException(string message) : base(message) {}
    }

    #endregion
}
