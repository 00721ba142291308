/*
 * Carries one row of a service-record search: ticket and queue identifiers, the business type,
 * staff member, window and branch names, plus four timestamps and an evaluation result, all as
 * plain serializable properties with no logic between them.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class DetailSearchModel
    {
        private string _id;
        private string _businessNumber;
        private string _businessTypeName;
        private string _staffName;
        private string _winNumber;
        private string _networkName;
        /// <summary>
        /// The four DateTime fields start at the local time the object is built, so a row whose
        /// times are never assigned reports its creation moment rather than DateTime.MinValue.
        /// </summary>
        private DateTime _takeNumberTime = DateTime.Now;
        private DateTime _handleTime = DateTime.Now;
        private DateTime _endTime = DateTime.Now;
        private DateTime _evaluateTime = DateTime.Now;
        /// <summary>
        /// The numeric result and its text form are stored independently; setting one never updates
        /// the other, so whoever fills the row must keep them consistent.
        /// </summary>
        private int _evaluateResult;
        private string evaluateResultString;
        private string _Queue;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Queue is backed by _Queue and, like the other string fields here, stays null until
        /// assigned.
        /// </summary>
        public string Queue
        {
            get { return _Queue; }
            set { _Queue = value; }
        }

        /// <summary>
        /// BusinessNumber is a string, so any leading zeros or prefixes in the ticket number are
        /// kept exactly as given.
        /// </summary>
        public string BusinessNumber
        {
            get { return _businessNumber; }
            set { _businessNumber = value; }
        }
        /// <summary>
        /// 申请的业务类型
        /// </summary>
        public string BusinessTypeName
        {
            get { return _businessTypeName; }
            set { _businessTypeName = value; }
        }
        /// <summary>
        /// 处理的人员姓名
        /// </summary>
        public string StaffName
        {
            get { return _staffName; }
            set { _staffName = value; }
        }
        public string WinNumber
        {
            get { return _winNumber; }
            set { _winNumber = value; }
        }
        public string NetworkName
        {
            get { return _networkName; }
            set { _networkName = value; }
        }
        /// <summary>
        /// 取号时间
        /// </summary>
        public DateTime TakeNumberTime
        {
            get { return _takeNumberTime; }
            set { _takeNumberTime = value; }
        }
        /// <summary>
        /// 处理时间
        /// </summary>
        public DateTime HandleTime
        {
            get { return _handleTime; }
            set { _handleTime = value; }
        }
        /// <summary>
        /// 办理完成时间
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }
        /// <summary>
        /// 评价时间
        /// </summary>
        public DateTime EvaluateTime
        {
            get { return _evaluateTime; }
            set { _evaluateTime = value; }
        }
        /// <summary>
        /// 评价结果 int
        /// </summary>
        public int EvaluateResult
        {
            get { return _evaluateResult; }
            set { _evaluateResult = value; }
        }
        /// <summary>
        /// 评价结果 string
        /// </summary>
        public string EvaluateResultString
        {
            get { return evaluateResultString; }
            set { evaluateResultString = value; }
        }
    }
}
