/*
 * Links a resource id to a referring record, given by an id and a string naming the referrer, with
 * creator and modifier ids and times.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
  public class WmResourceRefModel
  {

    private string id;

    private string rescourceId;

    /// <summary>
    /// Only an id is held; the record itself is not loaded, and nothing checks that it exists.
    /// </summary>
    private string reffererId;

    private string refferer;

    private string createId;

    /// <summary>
    /// DateTime fields start at DateTime.MinValue until assigned.
    /// </summary>
    private DateTime createTime;

    private string modifyId;

    private DateTime modifyTime;

    public string Id
    {
      get { return id; }
      set { id = value; }
    }

    public string RescourceId
    {
      get { return rescourceId; }
      set { rescourceId = value; }
    }

    public string ReffererId
    {
      get { return reffererId; }
      set { reffererId = value; }
    }

    public string Refferer
    {
      get { return refferer; }
      set { refferer = value; }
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
