namespace CORIOmaster.Core.Messaging.Errors
{
    /// <summary>
    /// An error that a device reported: its numeric code and what it says.
    /// </summary>
    public class MessageError
    {
        public MessageError(int code, string description)
        {
            Code = code;
            Description = description;
        }

        public int Code { get; }

        public string Description { get; }
    }
}
