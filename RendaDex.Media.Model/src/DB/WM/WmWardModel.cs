/*
 * Describes one ward: id, ward code, a name held in two mirrored properties, a type, an order
 * number, a department name, and creator and modifier ids with times.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{

  public class WmWardModel
  {

    private string id;

    private string wardCode;

    private string name;

    private string wardName;

    private string type;

    private string orderNo;

    private string createId;

    private DateTime createTime;

    private string modifyId;

    private DateTime modifyTime;

    private string deptName;

    public string Id
    {
      get { return id; }
      set { id = value; }
    }

    public string WardCode
    {
      get { return wardCode; }
      set { wardCode = value; }
    }

    /// <summary>
    /// Writing Name also writes wardName, so Name and WardName always read the same value after a
    /// set through either property; for example, setting Name to "A" makes WardName return "A".
    /// </summary>
    public string Name
    {
      get { return name; }
      set { name = value; wardName = value; }
    }

    /// <summary>
    /// Mirrors Name the other way; the last set through either property wins.
    /// </summary>
    public string WardName
    {
      get { return wardName; }
      set { wardName = value; name = value; }
    }

    public string Type
    {
      get { return type; }
      set { type = value; }
    }

    public string OrderNo
    {
      get { return orderNo; }
      set { orderNo = value; }
    }

    public string CreateId
    {
      get { return createId; }
      set { createId = value; }
    }

    public DateTime CreateTime
    {
      get { return createTime; }
      set { createTime = value; }
    }

    public string ModifyId
    {
      get { return modifyId; }
      set { modifyId = value; }
    }

    public DateTime ModifyTime
    {
      get { return modifyTime; }
      set { modifyTime = value; }
    }

    public string DeptName
    {
      get { return deptName; }
      set { deptName = value; }
    }



  }
}
