/*
 * Forwards user messages and exceptions to the IMessageGenerator it was built with, and adds no
 * formatting of its own.
 */
using System;

namespace SignsCommon
{
    public interface IMessageGenerator
    {
        void SendMessage(string message);

        void SendExceptionMessage(Exception ex);
    }

    /// <summary>
    /// Passes messages to the generator it is given.
    /// </summary>
    public class MessageGenerator
    {
        private readonly IMessageGenerator generator;

        /// <summary>
        /// The generator is stored as given and used on every later call.
        /// </summary>
        public MessageGenerator(IMessageGenerator generator)
        {
            this.generator = generator;
        }

        public void SendMessageToUser(string message)
        {
            generator.SendMessage(message);
        }

        public void SendExceptionToUser(Exception ex)
        {
            generator.SendExceptionMessage(ex);
        }
    }
}
