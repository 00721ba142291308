/*
 * Serves generated test data for the "test" responder. Process trims and lowers the action and,
 * after a CommonPermission check, either pages out generated users or answers a posted user list.
 * PageFind builds ten users with five orders each from the private User and Order classes, wraps
 * them in a ResponseModel and writes JSON, optionally wrapped in a JSONP callback. Destory
 * deserializes posted users into the same classes and answers only when the list is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Responders;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 测试工具
    /// </summary>
    public class TestResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// 用户模型
        /// </summary>
        private class User
        {
            /// <summary>
            /// ID
            /// </summary>
            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            /// <summary>
            /// 用户名
            /// </summary>
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            /// <summary>
            /// 邮箱
            /// </summary>
            public string Email
            {
                get { return email; }
                set { email = value; }
            }

            /// <summary>
            /// 排序
            /// </summary>
            public int Bold
            {
                get { return bold; }
                set { bold = value; }
            }

            /// <summary>
            /// 订单列表
            /// </summary>
            public List<Order> Orders
            {
                get { return orders; }
                set { orders = value; }
            }

            /// <summary>
            /// The defaults give a freshly created User non-null strings, a zero Bold and an Orders
            /// list that is ready for Add calls.
            /// </summary>
            private string id = string.Empty;
            private string name = string.Empty;
            private string email = string.Empty;
            private int bold = 0;
            private List<Order> orders = new List<Order>();
        }

        /// <summary>
        /// 订单模型
        /// </summary>
        private class Order
        {
            /// <summary>
            /// ID
            /// </summary>
            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            /// <summary>
            /// 用户ID
            /// </summary>
            public string UserID
            {
                get { return userID; }
                set { userID = value; }
            }

            /// <summary>
            /// 状态
            /// </summary>
            public string Status
            {
                get { return status; }
                set { status = value; }
            }

            /// <summary>
            /// 价格
            /// </summary>
            public int Price
            {
                get { return price; }
                set { price = value; }
            }

            /// <summary>
            /// The defaults keep every string non-null and Price at zero until it is set.
            /// </summary>
            private string id = string.Empty;
            private string userID = string.Empty;
            private string status = string.Empty;
            private int price = 0;
        }


        /// <summary>
        /// 响应者ID
        /// </summary>
        public string ID
        {
            get { return "test"; }
        }

        /// <summary>
        /// 请求处理
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string command = request.Params.Get("action");
            // A missing action stays null and matches no case, so nothing is written. Otherwise
            // surrounding spaces and letter case are ignored.
            if (null != command) command = command.Trim().ToLower();

            switch (command)
            {
                case "pagefind":
                    if (this.CheckPermission(this.CommonPermission, true))
                        this.PageFind(request, response);
                    break;
                case "destroy":
                    if (this.CheckPermission(this.CommonPermission, true))
                        this.Destory(request, response);
                    break;
            }
        }

        /// <summary>
        /// Writes a ResponseModel with Third set to true and a fixed message, but only when data
        /// parses to at least one user. Missing or empty data, or an empty list, leaves the
        /// response empty.
        /// </summary>
        private void Destory(HttpRequest request, HttpResponse response)
        { 
            string data=request.Params.Get("data");

            if(!string.IsNullOrEmpty(data))
            {
                List<User> users = JsonHelper.DeserializeObject<List<User>>(data);
                if(null!=users&&users.Count>0)
                {
                    ResponseModel result = new ResponseModel();
                    result.Third = true;
                    result.Fourth = "this is the message";
                    string resp = JsonHelper.SerializeObject(result);
                    response.Write(resp);
                }
            }
        }
        /// <summary>
        /// 分页获取测试用户列表
        /// </summary>
        /// <param name="request">请求消息</param>
        /// <param name="response">响应消息</param>
        private void PageFind(HttpRequest request, HttpResponse response)
        {
            string str = string.Empty;
            // page, start and limit default to 1, 0 and 1 when absent. Convert.ToInt32 throws on
            // text that is not a number.
            int page = 1;
            str = request.Params.Get("page");
            if (!string.IsNullOrEmpty(str)) page = Convert.ToInt32(str);

            int start = 0;
            str = request.Params.Get("start");
            if (!string.IsNullOrEmpty(str)) start = Convert.ToInt32(str);

            int limit = 1;
            str = request.Params.Get("limit");
            if (!string.IsNullOrEmpty(str)) limit = Convert.ToInt32(str);

            string callback = request.Params.Get("callback"); // 跨域回调接口


            Random random = new Random((int)DateTime.Now.Ticks);
            List<User> users = new List<User>();
            User user;
            Order order;
            for (int i = 0; i < 10; i++)
            {
                user = new User();
                user.Id = Guid.NewGuid().ToString("D");
                user.Name = "user name " + i;
                user.Email = "user email" + i;

                for (int j = 0; j < 5; j++)
                {
                    order = new Order();
                    order.Id = Guid.NewGuid().ToString("D");
                    order.UserID = user.Id;
                    order.Status = j.ToString();
                    // Next(100, 200) excludes its upper bound, so prices run from 100 to 199.
                    order.Price = random.Next(100, 200);

                    user.Orders.Add(order);
                }
                users.Add(user);
            }

            // First carries the ten users and Second their count (10). Third and Fourth hold a
            // fixed flag and message.
            ResponseModel resp = new ResponseModel
            {
                First = users,
                Second = users.Count,
                Third = true,
                Fourth = "this is the message"
            };

            string content = JsonHelper.SerializeObject(resp);

            // 构建跨域json
            string output = string.Empty;
            // The callback is used only when it looks like a JavaScript identifier or dotted name,
            // so jQuery123.cb yields jQuery123.cb({...}). Any other value, such as one containing
            // parentheses, gets plain JSON.
            if (!string.IsNullOrEmpty(callback) && Regex.IsMatch(callback, @"^[A-Za-z_$][\w$.]*$")) output = callback + "(" + content + ")";
            else output = content;

            // 输出响应数据
            response.Write(output);
        }


    }
}
