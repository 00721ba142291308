/*
 * Five untyped result slots plus an untyped Success: First starts as a boxed false, and the rest
 * start as null.
 */
namespace RendaDex.Media.Model.Web
{
    public class ResponseModel
    {
        /// <summary>
        /// (bool)First works on a fresh instance, but (bool)Success throws NullReferenceException
        /// until Success is assigned.
        /// </summary>
        private object first=false; // 第一个值
        private object second;
        private object third;
        private object fourth;
        private object fifth;

        public object First { get { return first; } set { first = value; } }
        public object Second { get { return second; } set { second = value; } }
        public object Third { get { return third; } set { third = value; } }
        public object Fourth { get { return fourth; } set { fourth = value; } }
        public object Fifth { get { return fifth; } set { fifth = value; } }
        public object Success { get; set; }    //业务是否成功
    }
}
