/*
 * Serves HTTP requests for reading and editing configuration rows, including per-department copies
 * of a hospital-wide setting. Process reads the action parameter and hands off to one private
 * handler. Each handler reads its own parameters, calls ConfigsDal or DepartmentDAL, and writes a
 * ResponseModel through ResponseWrite, with First set to true and the payload in Second. Handlers
 * rethrow every exception, so Process's catch is the single place where a failure becomes a
 * response. A department config is created by copying the hospital-wide row found by ParamCode,
 * and each department may have at most one such row.
 */
using RendaDex.Media.Model;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using WIT120.HWG.Model;
using WIT120.HWG.Model.Responder;
using WIT120.HWG.Server.BLL;
using WIT120.HWG.Server.Common;
using WIT120.HWG.Server.DAL;

namespace RendaDex.Media.Web.BehindCode.Responders.HWG.HWGBLL
{
    public class ConfigsResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// The fixed key "Configs" that this responder exposes through IResponder.
        /// </summary>
        public string ID
        {
            get
            {
                return "Configs";
            }
        }

        private ConfigsDal OCfDal = new ConfigsDal();
        private List<Configs> AllConfigsList = new List<Configs>();
        private IList<Configs> ModuleConfigsList = new List<Configs>();
        private Configs Config = new Configs();

        public void Process()
        {
            try
            {
                HttpRequest request = HttpContext.Current.Request;
                HttpResponse response = HttpContext.Current.Response;

                // request.Params merges the query string, form fields, cookies and server
                // variables, so action may come from any of them.
                string action = request.Params.Get("action");

                // An action that matches no case, including a missing one, writes no response at
                // all.
                switch (action)
                {
                    case "GetConfigTypeList":
                        GetConfigTypeList();
                        break;
                    case "GetConfigByModuleId":
                        GetConfigByModuleId(request, response);
                        break;
                    case "UpdateConfig":
                        UpdateConfig(request, response);
                        break;
                    case "GetDepConfigByParamCode":
                        GetDepConfigByParamCode(request, response);
                        break;
                    case "GetDepartmentTypeList":
                        GetDepartmentTypeList();
                        break;
                    case "GetDepartmentByDepartmentType":
                        GetDepartmentByDepartmentType(request, response);
                        break;
                    case "InsertDepConfig":
                        InsertDepConfig(request, response);
                        break;
                    case "DeleteDepConfig":
                        DeleteDepConfig(request, response);
                        break;
                }
            }
            catch (Exception ex)
            {
                // This is the only failure response: First false marks the failure and Fourth
                // carries the exception message rethrown by a handler.
                ResponseModel responseModel = new ResponseModel();
                responseModel.Fourth = ex.Message;
                responseModel.First = false;
                ResponseWrite(responseModel, false);
            }
        }

        private void GetConfigTypeList()
        {
            try
            {
                ConfigsDal OCfDal = new ConfigsDal();
                // Each returned row becomes one option, with Module as the option value and
                // InputStr as its label.
                List<Configs> ConfigList = OCfDal.GetConfigTypeList();

                List<ValueText> configTypeList = new List<ValueText>();
                // The "--请选择--" ("please select") option with value -1 always comes first, so an
                // empty result from the DAL still yields one option.
                configTypeList.Add(new ValueText()
                {
                    Value = "-1",
                    Text = "--请选择--"
                });
                configTypeList.AddRange(ConfigList.Select(a => new ValueText()
                {
                    Value = a.Module,
                    Text = a.InputStr
                }).ToList());

                ResponseModel responseModel = new ResponseModel()
                {
                    First = true,
                    Second = configTypeList
                };

                ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void GetConfigByModuleId(HttpRequest request, HttpResponse response)
        {
            try
            {
                // ModuleId is passed to the DAL unchanged, with no validation or conversion.
                string ModuleId = request.Params.Get("ModuleId");

                ConfigsDal OCfDal = new ConfigsDal();
                List<Configs> ConfigList = OCfDal.GetConfigByModuleId(ModuleId);

                ResponseModel responseModel = new ResponseModel()
                {
                    First = true,
                    Second = ConfigList
                };

                ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void UpdateConfig(HttpRequest request, HttpResponse response)
        {
            try
            {
                // The message starts as "修改失败！" ("update failed") with IsSuccess left unset, and
                // both change only if the DAL reports success. First stays true either way, so the
                // outcome is read from Second.IsSuccess.
                BLLRetrunMsg BLLRetrunMsg = new BLLRetrunMsg() { Msg = "修改失败！" };
                string ID = request.Params.Get("ID");
                string ParamValue = request.Params.Get("ParamValue");
                // ID, ParamValue and StopFlag all go to the DAL as raw strings.
                string StopFlag = request.Params.Get("StopFlag");

                ConfigsDal OCfDal = new ConfigsDal();
                if (OCfDal.UpdateConfig(ID, ParamValue, StopFlag))
                {
                    BLLRetrunMsg.IsSuccess = true;
                    BLLRetrunMsg.Msg = "修改成功！";
                }

                ResponseModel responseModel = new ResponseModel()
                {
                    First = true,
                    Second = BLLRetrunMsg
                };

                ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void GetDepConfigByParamCode(HttpRequest request, HttpResponse response)
        {
            try
            {
                string ParamCode = request.Params.Get("ParamCode");

                ConfigsDal OCfDal = new ConfigsDal();

                // Returns the department-level rows that share this ParamCode, for listing the
                // existing overrides of one setting.
                List<Configs> OCfList = OCfDal.GetDepConfigByParamCode(ParamCode);

                ResponseModel responseModel = new ResponseModel()
                {
                    First = true,
                    Second = OCfList
                };

                ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void GetDepartmentTypeList()
        {
            try
            {
                // The department types are fixed in code rather than read from storage. After the
                // placeholder, values 1 to 4 label outpatient, medical technology, pharmacy and
                // inpatient.
                List<ValueText> DepartmentTypeList = new List<ValueText>();
                DepartmentTypeList.Add(new ValueText()
                {
                    Value = "-1",
                    Text = "--请选择--"
                });
                DepartmentTypeList.Add(new ValueText()
                {
                    Value = "1",
                    Text = "门诊"
                });
                DepartmentTypeList.Add(new ValueText()
                {
                    Value = "2",
                    Text = "医技"
                });
                DepartmentTypeList.Add(new ValueText()
                {
                    Value = "3",
                    Text = "药房"
                });
                DepartmentTypeList.Add(new ValueText()
                {
                    Value = "4",
                    Text = "住院"
                });
            

                ResponseModel responseModel = new ResponseModel()
                {
                    First = true,
                    Second = DepartmentTypeList
                };

                ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void GetDepartmentByDepartmentType(HttpRequest request, HttpResponse response)
        {
            try
            {
                string DepartmentType = request.Params.Get("DepartmentType");

                DepartmentDAL OCfDal = new DepartmentDAL();
                // This handler uses DepartmentDAL rather than ConfigsDal and passes the
                // DepartmentType string unchanged.
                List<Department> OCfList = OCfDal.GetDeptListByDepttype(DepartmentType);

                ResponseModel responseModel = new ResponseModel()
                {
                    First = true,
                    Second = OCfList
                };

                ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void InsertDepConfig(HttpRequest request, HttpResponse response)
        {
            try
            {
                ConfigsDal OCfDal = new ConfigsDal();
                // As in UpdateConfig, the failure text "新增失败！" ("add failed") stays in place
                // unless a later step succeeds or replaces it with a more specific reason.
                BLLRetrunMsg BLLRetrunMsg = new BLLRetrunMsg() { Msg = "新增失败！" };
                string ParamCode = request.Params.Get("ParamCode");

                // The hospital-wide row for ParamCode serves as the template for the new
                // department row. If no such row exists, nothing is inserted and the message says
                // so.
                Configs ConfigInfo = OCfDal.GetByParamCode(ParamCode);

                if (ConfigInfo == null)
                {
                    BLLRetrunMsg.Msg = "ParamCode参数值未查询到对应的全院配置！";
                }
                else
                {
                    string DepID = request.Params.Get("DepID");
                    List<Configs> DepConfigList = OCfDal.GetDepConfigByParamCode(ParamCode);
                    // A department may have only one override per ParamCode. For example, if rows
                    // exist for DepIDs "101" and "102" and the request sends "102", the insert is
                    // refused. The comparison is an exact, case-sensitive string match.
                    if (DepConfigList.ToList().Where(a => a.DepartmentID == DepID).Count() > 0)
                    {
                        BLLRetrunMsg.Msg = "已存在该科室的配置，请勿重复添加！";
                    }
                    else
                    {
                        // Clearing ID keeps the new row from carrying the hospital-wide row's ID.
                        // Every field except ID, department and ParamValue is inherited from the
                        // template row.
                        ConfigInfo.ID = null;
                        ConfigInfo.DepartmentID = DepID;
                        ConfigInfo.DepartmentName = request.Params.Get("DepName");
                        ConfigInfo.ParamValue = request.Params.Get("ParamValue");
                        if (OCfDal.InsertDepConfig(ConfigInfo))
                        {
                            BLLRetrunMsg.IsSuccess = true;
                            BLLRetrunMsg.Msg = "新增成功！";
                        }
                    }
                }

                ResponseModel responseModel = new ResponseModel()
                {
                    First = true,
                    Second = BLLRetrunMsg
                };

                ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void DeleteDepConfig(HttpRequest request, HttpResponse response)
        {
            try
            {
                // The message stays "删除失败！" ("delete failed") unless DelDepConfig returns true for
                // the given row ID.
                BLLRetrunMsg BLLRetrunMsg = new BLLRetrunMsg() { Msg = "删除失败！" };
                string ID = request.Params.Get("ID");

                ConfigsDal OCfDal = new ConfigsDal();
                if (OCfDal.DelDepConfig(ID))
                {
                    BLLRetrunMsg.IsSuccess = true;
                    BLLRetrunMsg.Msg = "删除成功！";
                }

                ResponseModel responseModel = new ResponseModel()
                {
                    First = true,
                    Second = BLLRetrunMsg
                };

                ResponseWrite(responseModel, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
