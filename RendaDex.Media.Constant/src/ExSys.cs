using System;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// The system's own exception: a rule of the program was broken.
    /// </summary>
    [Serializable]
    public class ExSys : Exception
    {
        public ExSys(string message) : base(message) { }

        public ExSys(string format, params object[] args) : base(string.Format(format, args)) { }
    }
}
