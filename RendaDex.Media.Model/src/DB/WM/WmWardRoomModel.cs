/*
 * Describes one room row: id, room id, ward code, room label, an enable flag, an order number,
 * creator and modifier ids with times, plus ward name, bed name and call number.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{

  public class WmWardRoomModel
  {

    private string id;

    /// <summary>
    /// Kept apart from Id; this class does not tie the two together.
    /// </summary>
    private string roomId;

    private string wardCode;

    private string room;

    /// <summary>
    /// A string flag, so any text is accepted and must be compared as text.
    /// </summary>
    private string enable;

    private string orderNo;

    private string createId;

    private DateTime createTime;

    private string modifyId;

    private DateTime modifyTime;

    /// <summary>
    /// These three strings are stored as set; none is derived from WardCode, RoomId or any other
    /// field.
    /// </summary>
    private string wardName;

    private string bedName;

    /// <summary>
    /// A string, so leading zeros in a number are kept.
    /// </summary>
    private string callNumber;

    public string Id
    {
      get { return id; }
      set { id = value; }
    }

    public string RoomId
    {
      get { return roomId; }
      set { roomId = value; }
    }

    public string WardCode
    {
      get { return wardCode; }
      set { wardCode = value; }
    }

    public string Room
    {
      get { return room; }
      set { room = value; }
    }

    public string Enable
    {
      get { return enable; }
      set { enable = value; }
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

    public string WardName
    {
      get { return wardName; }
      set { wardName = value; }
    }

    public string BedName
    {
      get { return bedName; }
      set { bedName = value; }
    }

    public string CallNumber
    {
      get { return callNumber; }
      set { callNumber = value; }
    }


  }
}
