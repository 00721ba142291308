/*
 * Mutable serializable record of one program send, holding the program reference, device,
 * schedule, send and check state fields, user ids and times, and extra display fields. Equals and
 * GetHashCode look only at Id, so two sends with equal Id strings match in collections even when
 * their states differ. ToString formats 22 of the backing fields on one line. The nested Consts
 * hold the strings meant for SendState, CheckState and Type.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class ProgramSendModel
    {
        private string id = "";
        private string programId = "";
        private string name = "";
        /// <summary>
        /// Priority starts at 1, while Len and Order start at 0 because they are int fields without
        /// initializers.
        /// </summary>
        private int priority = 1;
        /// <summary>
        /// All six DateTime fields take DateTime.Now at construction, so a send that was never
        /// checked or cancelled still shows check, uncheck and cancel times equal to its creation
        /// moment.
        /// </summary>
        private DateTime beginTime = DateTime.Now;
        private DateTime endTime = DateTime.Now;
        private string deviceId = "";
        private string type = "";
        private string sendState = "";
        private string checkState = "";
        private string sendUserId = "";
        private string checkUserId = "";
        private string uncheckUserId = "";
        private string cancelUserId = "";
        private DateTime sendTime = DateTime.Now;
        private DateTime checkTime = DateTime.Now;
        private DateTime uncheckTime = DateTime.Now;
        private DateTime cancelTime = DateTime.Now;
        private string data = "";
        private string batch = "";

        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        public string ProgramId
        {
            get { return programId; }
            set { programId = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private int len;
        public int Len
        {
            get { return len; }
            set { len = value; }
        }
        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }
        public DateTime BeginTime
        {
            get { return beginTime; }
            set { beginTime = value; }
        }
        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }
        private int order;
        public int Order
        {
            get { return order; }
            set { order = value; }
        }
        public string DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }
        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        public string SendState
        {
            get { return sendState; }
            set { sendState = value; }
        }
        public string CheckState
        {
            get { return checkState; }
            set { checkState = value; }
        }
        public string SendUserId
        {
            get { return sendUserId; }
            set { sendUserId = value; }
        }
        public string CheckUserId
        {
            get { return checkUserId; }
            set { checkUserId = value; }
        }
        public string UncheckUserId
        {
            get { return uncheckUserId; }
            set { uncheckUserId = value; }
        }
        public string CancelUserId
        {
            get { return cancelUserId; }
            set { cancelUserId = value; }
        }
        public DateTime SendTime
        {
            get { return sendTime; }
            set { sendTime = value; }
        }
        public DateTime CheckTime
        {
            get { return checkTime; }
            set { checkTime = value; }
        }
        public DateTime UncheckTime
        {
            get { return uncheckTime; }
            set { uncheckTime = value; }
        }
        public DateTime CancelTime
        {
            get { return cancelTime; }
            set { cancelTime = value; }
        }
        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        public string Batch
        {
            get { return batch; }
            set { batch = value; }
        }

        private string playerName;
        public string PlayerName
        {
            get { return playerName; }
            set { playerName = value; }
        }

        /// <summary>
        /// Program, PlayerName and ResetTimes start as null, unlike the string fields above, which
        /// start as empty strings.
        /// </summary>
        private ProgramModel program;
        public ProgramModel Program
        {
            get { return program; }
            set { program = value; }
        }

        /// <summary>
        /// These auto-properties start as null and, like PlayerName, Program and ResetTimes, are
        /// left out of ToString.
        /// </summary>
        public string Mac { get; set; }
        /// <summary>
        /// Account and name of the user who sent it (shown with the send, not stored).
        /// </summary>
        public string Account { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// "y" when the program was sent before (in the program send log), else "n".
        /// </summary>
        public string isProgramAlreadySend { get; set; }
        private string resetTimes;
        public string ResetTimes
        {
            get { return resetTimes; }
            set { resetTimes = value; }
        }
        #region override base method.
        /// <summary>
        /// Equality is by Id only. Two instances whose Ids are both null also compare equal,
        /// because string == treats two nulls as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // The as operator gives null for any other type, so such objects return false; a
            // derived type is still compared by Id.
            var p = obj as ProgramSendModel;
            if (p == null) return false;
            // String == is an ordinal, case-sensitive comparison, so Ids "A1" and "a1" count as
            // different sends.
            return Id == p.Id;
        }
        public override int GetHashCode()
        {
            // Hashes the same field that Equals compares, so equal objects get the same hash, and
            // a null Id maps to 0. If Id changes after the object is added to a HashSet or used as
            // a Dictionary key, the object sits in the wrong bucket and can no longer be found.
            return id == null ? 0 : id.GetHashCode();
        }
        public override string ToString()
        {
            // Placeholders {0} to {21} match the 22 arguments in order. DateTime values use the
            // current culture because no format provider is passed. When a field is added, update
            // the format string and the argument list together; an index past the last argument
            // makes String.Format throw FormatException.
            return String.Format("id={0},programId={1},name={2},len={3},priority={4},beginTime={5},endTime={6},order={7},deviceId={8},type={9},sendState={10},checkState={11},sendUserId={12},checkUserId={13},uncheckUserId={14},cancelUserId={15},sendTime={16},checkTime={17},uncheckTime={18},cancelTime={19},data={20},batch={21}", id, programId, name, len, priority, beginTime, endTime, order, deviceId, type, sendState, checkState, sendUserId, checkUserId, uncheckUserId, cancelUserId, sendTime, checkTime, uncheckTime, cancelTime, data, batch);
        }
        #endregion

        public static class Consts
        {
            /// <summary>
            /// Values meant for SendState. The field itself starts as an empty string, which
            /// matches none of them.
            /// </summary>
            public static class SendState
            {
                public const string Unsent = "unsent";
                public const string Sending = "sending";
                public const string Success = "success";
                public const string Failed = "failed";
                public const string resource_Syncing = "resource_Syncing";
            }
            /// <summary>
            /// The first three strings equal those in Other.CheckState, and "cancelled" is added.
            /// </summary>
            public static class CheckState
            {
                public const string Unchecked = "unchecked";
                public const string CheckFailed = "checkfailed";
                public const string Checked = "checked";
                public const string Cancelled = "cancelled";
            }
            /// <summary>
            /// Send types are full words, unlike ProgramModel.Consts.Type ("n", "l", "i"), so the
            /// two sets cannot be swapped.
            /// </summary>
            public static class Type
            {
                public const string Normal = "normal";
                public const string Text = "text";
                public const string Reserved = "reserved";
            }
        }
    }
}
