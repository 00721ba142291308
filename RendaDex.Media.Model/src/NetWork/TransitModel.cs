/*
 * Two mutable carriers for a transit message. TransitRequestModel holds a target, type, flag, text
 * content, remark, two byte arrays and ExpiredSeconds. TransitResponseModel has the same fields
 * but no ExpiredSeconds. Neither class is marked Serializable, unlike the DB models, and every
 * field starts as null or 0.
 */
namespace RendaDex.Media.Model.NetWork
{
    public class TransitRequestModel
    {
        private string to;
        private int transitType;
        /// <summary>
        /// Starts at 0 when never set, and this class does not check its range.
        /// </summary>
        private int expiredSeconds;
        private int flag;
        private string content;
        private string remark;
        /// <summary>
        /// Arrays are held by reference, so the getter returns the same array, and changes a caller
        /// makes through it show up in this object.
        /// </summary>
        private byte[] data;
        private byte[] imageData;


        public string To
        {
            get { return to; }
            set { to = value; }
        }
        public int TransitType
        {
            get { return transitType; }
            set { transitType = value; }
        }
        public int ExpiredSeconds
        {
            get { return expiredSeconds; }
            set { expiredSeconds = value; }
        }
        public int Flag
        {
            get { return flag; }
            set { flag = value; }
        }
        public string Content
        {
            get { return content; }
            set { content = value; }
        }
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }
        public byte[] ImageData
        {
            get { return imageData; }
            set { imageData = value; }
        }
    }

    /// <summary>
    /// Has the same fields as the request except ExpiredSeconds, so copying a request into a
    /// response field by field drops that value.
    /// </summary>
    public class TransitResponseModel
    {
        private string to;
        private int transitType;
        private int flag;
        private string content;
        private string remark;
        private byte[] data;
        private byte[] imageData;

        public string To
        {
            get { return to; }
            set { to = value; }
        }
        public int TransitType
        {
            get { return transitType; }
            set { transitType = value; }
        }
        public int Flag
        {
            get { return flag; }
            set { flag = value; }
        }
        public string Content
        {
            get { return content; }
            set { content = value; }
        }
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }
        public byte[] ImageData
        {
            get { return imageData; }
            set { imageData = value; }
        }
    }
}
