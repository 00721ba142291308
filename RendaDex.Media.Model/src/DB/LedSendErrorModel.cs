/*
 * Records a failure to send a program to an LED screen by screen name, program name, error type
 * and text, and creation time; it is a plain property bag with no defaults.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    public class LedSendErrorModel
    {
        private string id;
        private string ledName;
        private string programName;
        private string errorType;
        private string errorContent;
        /// <summary>
        /// cteatedTime backs CreatedTime and stays DateTime.MinValue until assigned; the string
        /// fields stay null.
        /// </summary>
        private DateTime cteatedTime;

        public string ID
        {
            get { return this.id; }
            set { this.id = value; }
        }
        public string LedName
        {
            get { return this.ledName; }
            set { this.ledName = value; }
        }
        public string ProgramName
        {
            get { return this.programName; }
            set { this.programName = value; }
        }

        public string ErrorType
        {
            get { return this.errorType; }
            set { this.errorType = value; }
        }

        public string ErrorContent
        {
            get { return this.errorContent; }
            set { this.errorContent = value; }
        }
        public DateTime CreatedTime
        {
            get { return this.cteatedTime; }
            set { this.cteatedTime = value; }
        }
    }
}
