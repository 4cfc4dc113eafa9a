using System;
using Bentley.Interop.MicroStationDGN;
using SignsCommon;

namespace BraviLia
{
    public class LogMessage : IMessageGenerator
    {
        /// <summary>
        /// Each line is prefixed with the local short date and time, then a comma and a colon.
        /// </summary>
        public void SendMessage(string message)
        {
            ORDSignsApp.log.WriteLine(DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString() + ": " + message);
        }

        /// <summary>
        /// Sends exception message to the log file and formats it
        /// </summary>
        /// <param name="ex">Exception object containing exception</param>
        public void SendExceptionMessage(Exception ex)
        {
            SendMessage(ORDSignsApp.log.BuildExceptionMessage(ex).ToString());
        }
    }
}
