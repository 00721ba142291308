/*
 * Manages API tokens: it adds, removes, lists and modifies them, dispatched on an exact action
 * string. Tokens are stored and read through TokenConfiguration. Each handler answers with a
 * ResponseModel whose First flag marks success and whose Second holds either the token list or a
 * translated message. Validation failures write a translated message and return before
 * TokenConfiguration is touched.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class TokenResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "token";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            // Action names must match exactly, including romovetokens. Other values write nothing.
            switch (action)
            {
                case "addtokens":
                    AddTokens(request, response);
                    break;
                case "romovetokens":
                    RemoveTokens(request, response);
                    break;
                case "findalltokens":
                    FindAllTokens(request, response);
                    break;
                case "modifytoken":
                    ModifyToken(request, response);
                    break;
            }
        }

        private void AddTokens(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            string enableString = request["enable"];
            TokenModel token = new TokenModel();
            
            // enable must be exactly true or false in lowercase. Anything else, including a
            // missing value or True, is rejected before a token is built.
            if (enableString == "true" || enableString == "false")
            {
                token.Enable = Convert.ToBoolean(enableString);
            }
            else
            {
                model.First = false;
                model.Second = Translate("the system is abnormal");
                ResponseWrite(model);
                return;
            }
            string remark = request["remark"];
            // An empty remark returns without writing any response, unlike the other validation
            // failures.
            if (string.IsNullOrEmpty(remark)) return;
            token.Remark = remark;
            // The Id is a fresh GUID in its hyphenated form. The token value is a second,
            // independent GUID with the hyphens removed, which leaves 32 hex digits.
            token.Id = Guid.NewGuid().ToString();
            token.Token = Guid.NewGuid().ToString().Replace("-", "");

            // The boolean from AddTokens alone decides between a bare success and the translated
            // failure message.
            bool result = TokenConfiguration.AddTokens(token);

            if (result)
            {
                model.First = true;
                ResponseWrite(model);

            }
            else
            {
                model.First = false;
                model.Second = Translate("operation was failed!");
                ResponseWrite(model);
            }
        }

        private void RemoveTokens(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            string ids = request["ids"];
            if (string.IsNullOrEmpty(ids))
            {
                model.First = false;
                model.Second = Translate("can not be empty");
                ResponseWrite(model);
                return;
            }
            // Ids arrive comma-separated and empty pieces are dropped, so a,,b, gives [a, b] and a
            // value of only commas ends as an empty list.
            string[] idArray = ids.Split(',');
            List<string> idList = new List<string>();
            for (int i = 0; i < idArray.Length; i++)
            {

                string id = idArray[i];
                if (!string.IsNullOrEmpty(id))
                {
                    idList.Add(id);
                }
            }
            // An all-empty list gets the same can not be empty message as a missing ids value.
            if (idList.Count > 0)
            {
                bool result = TokenConfiguration.RemoveTokens(idList);
                if (result)
                {
                    model.First = true;
                    ResponseWrite(model);

                }
                else
                {
                    model.First = false;
                    model.Second = Translate("operation was failed!");
                    ResponseWrite(model);
                }
            }
            else
            {
                model.First = false;
                model.Second = Translate("can not be empty");
                ResponseWrite(model);
                return;
            }
        }

        private void FindAllTokens(HttpRequest request, HttpResponse response)
        {
            List<TokenModel> tokens = TokenConfiguration.FindAllTokens();
            ResponseModel model = new ResponseModel();
            model.First = true;
            model.Second = tokens;
            // The list is written with ResponseWrite's second argument set to false, unlike every
            // other handler here.
            ResponseWrite(model, false);
        }

        /// <summary>
        /// Updates the remark and enable flag of the token with the given id. The TokenModel sent
        /// carries only Id, Remark and Enable.
        /// </summary>
        private void ModifyToken(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            string id = request["id"];
            string enableString = request["enable"];
            TokenModel token = new TokenModel();

            if (enableString == "true" || enableString == "false")
            {
                token.Enable = Convert.ToBoolean(enableString);
            }
            else
            {
                model.First = false;
                model.Second = Translate("the system is abnormal");
                ResponseWrite(model);
                return;
            }
            string remark = request["remark"];
            // Both remark and id are required here, and unlike in AddTokens a missing remark gets
            // an error response.
            if (string.IsNullOrEmpty(remark)|| string.IsNullOrEmpty(id))
            {
                model.First = false;
                model.Second = Translate("can not be empty");
                ResponseWrite(model);
                return;
            }

            token.Id=id;
            token.Remark = remark;

            // A false result from ModifyToken answers with the translated delete failed message.
            bool result = TokenConfiguration.ModifyToken(token);

            if (result)
            {
                model.First = true;
                ResponseWrite(model);

            }
            else
            {
                model.First = false;
                model.Second = Translate("delete failed");
                ResponseWrite(model);
            }
        }
    }
}
