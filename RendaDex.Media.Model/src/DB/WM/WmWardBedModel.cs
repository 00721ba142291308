/*
 * Describes one bed row: id, ward code, bed label, room id, order number, creator and modifier ids
 * with times, plus ward and room names.
 */
using System;


namespace RendaDex.Media.Model.DB.WM
{

  public class WmWardBedModel
  {

    private string id;

    private string wardCode;

    private string bed;

    /// <summary>
    /// RoomId and WardCode are plain ids; WardName and RoomName are stored separately and are not
    /// looked up from them.
    /// </summary>
    private string roomId;

    /// <summary>
    /// A string, so ordering by it is textual unless parsed.
    /// </summary>
    private string orderNo;

    private string createId;

    private DateTime createTime;

    private string modifyId;

    private DateTime modifyTime;

    /// <summary>
    /// Set independently of WardCode and RoomId, so these names can disagree with them if only one
    /// side is updated.
    /// </summary>
    private string wardName;

    private string roomName;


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

    public string Bed
    {
      get { return bed; }
      set { bed = value; }
    }

    public string RoomId
    {
      get { return roomId; }
      set { roomId = value; }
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

    public string RoomName
    {
      get { return roomName; }
      set { roomName = value; }
    }


  }
}
