/*
 * Handles token administration requests over HTTP. Process reads the "action" parameter and routes
 * "addtokens", "romovetokens", "findalltokens" and "modifytoken" to a handler, each only after
 * CheckPermission(CommonPermission) returns true. Each handler validates request fields, builds a
 * TokenModel or an id list, calls the matching TokenConfiguration method, and replies with a
 * ResponseModel through ResponseWrite: First holds success, and Second holds a translated message
 * or the data. An unknown or missing action matches no case, so nothing is written. The request
 * and response arguments are passed along, but the handlers write only through ResponseWrite.
 */
using System;
using System.Web;
using RendaDex.DBUtility;
using RendaDex.Media.Model;
using RendaDex.Media.Service;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Serialization;
using System.Collections.Generic;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// token响应器
    /// </summary>
    public class TokenResponder :BaseResponder, IResponder
    {
        public string ID
        {
            // Fixed identifier returned for this responder.
            get { return "token"; }
        }

        public void Process() 
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // HttpRequest.Params merges the query string, form, cookies and server variables, so
            // "action" may arrive by GET or POST.
            var action = request.Params.Get("action");
            switch (action)
            {
                case "addtokens":
                    {
                        // When CheckPermission returns false, the handler is skipped and this
                        // method writes nothing itself.
                        if (CheckPermission(CommonPermission))
                            AddTokens(request, response);
                        break;
                    }
                // Clients must send exactly "romovetokens" to reach RemoveTokens.
                case "romovetokens":
                    {
                        if (CheckPermission(CommonPermission))
                            RemoveTokens(request, response);
                        break;
                    }
                case "findalltokens":
                    {
                        if (CheckPermission(CommonPermission))
                            FindAllTokens(request, response);
                        break;
                    }
                case "modifytoken":
                    {
                        if (CheckPermission(CommonPermission))
                            ModifyToken(request, response);
                        break;
                    }
            }
        }

        /// <summary>
        /// 添加Token
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        void AddTokens(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseObj = new ResponseModel();

            #region  构造model


            String enablestr = request["enable"];
            TokenModel tokenModel = new TokenModel();

            // Only the exact lowercase strings "true" and "false" are accepted. "True", "1" or a
            // missing value take the error branch, even though Convert.ToBoolean would parse
            // "True".
            if ((enablestr == "true") || (enablestr == "false"))
            {
                tokenModel.Enable = Convert.ToBoolean(enablestr);
            }
            else
            {
                // Validation failures reply with First false and a translated message, then return
                // before anything is stored.
                responseObj.First = false;
                responseObj.Second =  Translate("the system is abnormal");
                ResponseWrite(responseObj);
                return;
            }

            string remark = request["remark"];
            if (string.IsNullOrEmpty(remark))
            {
                responseObj.First = false;
                responseObj.Second = Translate("can not be empty");
                ResponseWrite(responseObj);
                return;
            }
            tokenModel.Remark = remark;
            // The record Id and the token value come from two separate GUIDs. Removing the dashes
            // turns the 36-character GUID text into a 32-character hex token.
            tokenModel.Id = Guid.NewGuid().ToString();

            //生成令牌
            tokenModel.Token = Guid.NewGuid().ToString().Replace("-", "");

            #endregion
            // A false result from the store is reported as "operation was failed!", with nothing
            // else in the reply.
            bool result = TokenConfiguration.AddTokens(tokenModel);
            if (result)
            {
                responseObj.First = true;
                ResponseWrite(responseObj);
            }
            else
            {
                responseObj.First = false;
                responseObj.Second = Translate("operation was failed!");
                ResponseWrite(responseObj);
            }

        }

        /// <summary>
        /// 删除Token
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        void RemoveTokens(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseObj = new ResponseModel();
            string ids = request["ids"];
            if (string.IsNullOrEmpty(ids))
            {
                responseObj.First = false;
                responseObj.Second = Translate("can not be empty");
                ResponseWrite(responseObj);
                return;
            }
            // Split keeps empty pieces, so the loop below drops them. For example, "a,,b," yields
            // ["a","b"]. Pieces are not trimmed, so " a" is kept as it stands.
            string[] idsArray = ids.Split(',');
            List<string> resultIds = new List<string>();

            for (int i = 0; i < idsArray.Length; i++)
            {
                string id = idsArray[i];
                if (!string.IsNullOrEmpty(id))
                {
                    resultIds.Add(id);
                }
            }

            // Input made only of commas, such as ",,", passes the first empty check but leaves
            // this list empty, so it gets the same "can not be empty" reply.
            if (resultIds.Count > 0)
            {
                bool result = TokenConfiguration.RemoveTokens(resultIds);
                if (result)
                {
                    responseObj.First = true;
                    ResponseWrite(responseObj);
                }
                else
                {
                    responseObj.First = false;
                    responseObj.Second = Translate("operation was failed!");
                    ResponseWrite(responseObj);
                }
            }
            else
            {
                responseObj.First = false;
                responseObj.Second = Translate("can not be empty");
                ResponseWrite(responseObj);
            }

        }

        /// <summary>
        /// 查找所有Token
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        void FindAllTokens(HttpRequest request, HttpResponse response) 
        {
            // Takes no request parameters. The whole list from TokenConfiguration is put into
            // Second unchanged.
            List<TokenModel> tokens = TokenConfiguration.FindAllTokens();
            
            ResponseModel responseObj = new ResponseModel();
            responseObj.First = true;
            responseObj.Second = tokens;
            ResponseWrite(responseObj);
        }

        /// <summary>
        /// 修改token
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        void ModifyToken(HttpRequest request, HttpResponse response) 
        {
            ResponseModel responseObj = new ResponseModel();

            #region  构造model

            string id = request["id"];

            String enablestr = request["enable"];
            // Only Id, Enable and Remark are filled from the request. Token stays unset on this
            // model.
            TokenModel tokenModel = new TokenModel();

            // Enable is checked before id and remark, so a bad enable value yields "the system is
            // abnormal" even when id is also missing.
            if ((enablestr == "true") || (enablestr == "false"))
            {
                tokenModel.Enable = Convert.ToBoolean(enablestr);
            }
            else
            {
                responseObj.First = false;
                responseObj.Second = Translate("the system is abnormal");
                ResponseWrite(responseObj);
                return;
            }

            string remark = request["remark"];
            // Id and remark are checked together and share one "can not be empty" reply.
            if (string.IsNullOrEmpty(remark) || string.IsNullOrEmpty(id))
            {
                responseObj.First = false;
                responseObj.Second = Translate("can not be empty");
                ResponseWrite(responseObj);
                return;
            }
            tokenModel.Id = id;
            tokenModel.Remark = remark;

            #endregion

            bool result = TokenConfiguration.ModifyToken(tokenModel);
            if (result)
            {
                responseObj.First = true;
                ResponseWrite(responseObj);
            }
            else
            {
                responseObj.First = false;
                // A false result from ModifyToken is answered with the "delete failed" message.
                responseObj.Second = Translate("delete failed");
                ResponseWrite(responseObj);
            }

        }


    }
}
