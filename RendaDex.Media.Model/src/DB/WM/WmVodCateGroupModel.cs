/*
 * Describes one video category group: id, name, a default flag, a belong string, a ward code, an
 * order number, and creator and modifier ids with times.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{

  public class WmVodCateGroupModel
  {

    private string id;

    private string name;

    /// <summary>
    /// A string, not a bool, so the default flag is whatever text is stored.
    /// </summary>
    private string isDefault;

    private string belong;

    private string wardCode;

    /// <summary>
    /// A short, so values outside -32768 to 32767 cannot be held; unlike the sibling models that
    /// use strings, this orders numerically.
    /// </summary>
    private short orderNo;

    private string createId;

    private DateTime createTime;

    private string modifyId;

    private DateTime modifyTime;

    public string Id
    {
      get { return id; }
      set { id = value; }
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public string IsDefault
    {
      get { return isDefault; }
      set { isDefault = value; }
    }

    public string Belong
    {
      get { return belong; }
      set { belong = value; }
    }

    public string WardCode
    {
      get { return wardCode; }
      set { wardCode = value; }
    }

    public short OrderNo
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


  }
}
