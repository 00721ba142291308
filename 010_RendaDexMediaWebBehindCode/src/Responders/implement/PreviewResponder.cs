using System;
using System.Drawing.Imaging;
using System.Web;

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class PreviewResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "preview"; }
        }

        public void Process()
        {
            var request = System.Web.HttpContext.Current.Request;
            var response = System.Web.HttpContext.Current.Response;
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "text":
                    {
                        if (CheckPermission(CommonPermission, true))
                        {
                            GenerateTextPreview(request, response);
                        }
                        break;
                    }
            }
        }

        private void GenerateTextPreview(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            string text = request.Params.Get("text");
            int width = (int)double.Parse(request.Params.Get("width"));
            int height = (int)double.Parse(request.Params.Get("height"));
        }
    }
}
