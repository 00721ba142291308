/*
 * Serves employee and department requests by reading the "action" request parameter and running
 * the matching handler; any other action, or none, runs no handler. The two list actions load data
 * from the DAL objects and write it back through ResponseWrite. The insert, update and delete
 * actions deserialize a JSON "EmployeeList" parameter, pass it to the DAL and write back its
 * boolean result. The import action reads a spreadsheet file named in the request and updates
 * doctor introductions row by row.
 */
using RendaDex.Media.Model;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Web;
using WIT120.HWG.Model;
using WIT120.HWG.Server.DAL;

namespace RendaDex.Media.Web.BehindCode.Responders.HWG.HWGBLL
{
    public class EmployeeResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "Employee";
            }
        }

        EmployeeDal OEmDal = new EmployeeDal();
        DepartmentDAL ODeDal = new DepartmentDAL();
        /// <summary>
        /// Only GetAllEmployee assigns this list; the department list field is never filled in the
        /// shown code.
        /// </summary>
        private List<Employee> AllEmployeeList = new List<Employee>();
        private List<Department> AllDepartmentList = new List<Department>();

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");

            switch (action)
            {
                case "GetAllEmployee":
                    GetAllEmployee(request, response);
                    break;
                case "GetDepartmentList":
                    GetDepartmentList(request, response);
                    break;
                case "InsertEmployeeList":
                    ResponseWrite(InsertEmployeeList(request, response));
                    break;
                case "UpdateEmployeeList":
                    ResponseWrite(UpdateEmployeeList(request, response));
                    break;
                case "DeleteEmployeeList":
                    ResponseWrite(DeleteEmployeeList(request, response));
                    break;
                case "ImportDoctorIntroduction":
                    // Unlike the three list edits above, the import's boolean result is not
                    // written to the response.
                    ImportDoctorIntroduction(request, response);
                    break;
            }
        }

        /// <summary>
        /// 全部医生列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void GetAllEmployee(HttpRequest request, HttpResponse response)
        {
            AllEmployeeList = OEmDal.Get();
            ResponseWrite(AllEmployeeList);
        }

        /// <summary>
        /// 科室
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void GetDepartmentList(HttpRequest request, HttpResponse response)
        {
            // Each department is reduced to a ValueName pair of DepartmentID and DepartmentName,
            // so clients get id/name pairs rather than full Department objects.
            List<ValueName<string, string>> DepartmentList = ODeDal.Get().Select(x => new ValueName<string, string>(x.DepartmentID, x.DepartmentName)).ToList();
            ResponseWrite(DepartmentList);
        }

        public bool InsertEmployeeList(HttpRequest request, HttpResponse response)
        {
            List<Employee> EmployeeList = new List<Employee>();
            // The empty list created above is replaced at once by whatever the "EmployeeList" JSON
            // parameter deserializes to.
            EmployeeList = JsonHelper.DeserializeObject<List<Employee>>(request.Params.Get("EmployeeList"));

            return OEmDal.InsertEmployeeList(EmployeeList);
        }

        public bool UpdateEmployeeList(HttpRequest request, HttpResponse response)
        {
            List<Employee> EmployeeList = new List<Employee>();
            EmployeeList = JsonHelper.DeserializeObject<List<Employee>>(request.Params.Get("EmployeeList"));

            return OEmDal.UpdateEmployeeList(EmployeeList);
        }

        public bool DeleteEmployeeList(HttpRequest request, HttpResponse response)
        {
            List<Employee> EmployeeList = new List<Employee>();
            EmployeeList = JsonHelper.DeserializeObject<List<Employee>>(request.Params.Get("EmployeeList"));

            return OEmDal.DeleteEmployeeList(EmployeeList);
        }

        public bool ImportDoctorIntroduction(HttpRequest request, HttpResponse response)
        {
            DataTable dt = new DataTable();
            List<Employee> EmployeeList = new List<Employee>();
            string deptID = null;
            string emptID = null;
            string emptTitle = null;
            string FileName = null;

            FileName = request.Params.Get("FileName");
            // The path is checked before any file access; if the check fails, the method returns
            // false without opening anything.
            if (!Utility.SecurityTool.CheckSecurityPath(FileName))
                return false;

            try
            {
                OleDbConnectionStringBuilder conBuilder = new OleDbConnectionStringBuilder();
                conBuilder.Provider = "Microsoft.ACE.OLEDB.12.0";
                conBuilder.DataSource = FileName;
                // HDR=NO keeps the first spreadsheet row as data and leaves columns addressed by
                // index, and IMEX=1 reads mixed-type columns as text.
                conBuilder["Extended Properties"] = "Excel 8.0;HDR=NO;IMEX=1";
                string conStr = conBuilder.ConnectionString;
                using (OleDbConnection cn = new OleDbConnection(conStr))
                {
                    cn.Open();
                    // Restricting the schema query to type "Table" lists the worksheets; column 2
                    // of a schema row is the table name, and row 0 picks the first one listed.
                    // With no sheets, Rows[0] throws and the catch returns false.
                    DataTable sheet = cn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    string sheetName = sheet.Rows[0][2].ToString();
                    string sql = string.Format("SELECT * FROM [{0}]", sheetName);
                    // The adapter opens its own connection from conStr instead of reusing cn.
                    OleDbDataAdapter ada = new OleDbDataAdapter(sql, conStr);
                    DataSet ds = new DataSet();
                    ada.Fill(ds);
                    dt = ds.Tables[0];
                }

                // Starting at 1 skips the first row, which HDR=NO keeps in the table. The third,
                // fourth and fifth columns supply the employee ID, department ID and title.
                for (int i = 1; i < dt.Rows.Count; i++)
                {
                    emptID = dt.Rows[i][2].ToString();
                    deptID = dt.Rows[i][3].ToString();
                    emptTitle = dt.Rows[i][4].ToString();

                    // The department ID comes before the employee ID here, the reverse of the
                    // column order read above. Each row is written separately, so a failure
                    // partway leaves the earlier rows already updated.
                    OEmDal.UpdateDoctorIntroduction(deptID, emptID, emptTitle);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, whether from opening the file, finding no sheet or a DAL update,
                // becomes a false result.
                return false;
            }
        }
    }
}
