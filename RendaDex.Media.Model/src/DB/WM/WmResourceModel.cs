/*
 * Describes one stored resource: its id, name, path and local path, size, extension, numeric
 * category, duration, an integer state with a code and description, an access time, and creator
 * and modifier ids with times. All members pass values straight through. Numeric fields start at
 * zero and DateTime fields start at DateTime.MinValue.
 */
using System;


namespace RendaDex.Media.Model.DB.WM
{
   public  class WmResourceModel
  {


    private string rescourceId;

    private string name;

    private string path;

    /// <summary>
    /// A long, so sizes above the int range fit; no unit is fixed here.
    /// </summary>
    private long size;

    private string extension;

    private int category;

    /// <summary>
    /// Decimal here, whereas Film.Duration is a long, so converting between them needs an explicit
    /// cast that drops any fractional part.
    /// </summary>
    private decimal duration;

    /// <summary>
    /// State, StateCode and StateDesc are stored separately, and nothing keeps them consistent.
    /// </summary>
    private int state;

    private string stateDesc;

    private DateTime accessTime;

    private string createId;

    private DateTime createTime;

    private string modifyId;

    private DateTime modifyTime;

    private string stateCode;

    private string localPath;

    public string RescourceId
    {
      get { return rescourceId; }
      set { rescourceId = value; }
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public string Path
    {
      get { return path; }
      set { path = value; }
    }

    public long Size
    {
      get { return size; }
      set { size = value; }
    }

    public string Extension
    {
      get { return extension; }
      set { extension = value; }
    }

    public int Category
    {
      get { return category; }
      set { category = value; }
    }

    public decimal Duration
    {
      get { return duration; }
      set { duration = value; }
    }

    public int State
    {
      get { return state; }
      set { state = value; }
    }

    public string StateDesc
    {
      get { return stateDesc; }
      set { stateDesc = value; }
    }

    public DateTime AccessTime
    {
      get { return accessTime; }
      set { accessTime = value; }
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

    public string StateCode
    {
      get { return stateCode; }
      set { stateCode = value; }
    }

    public string LocalPath
    {
      get { return localPath; }
      set { localPath = value; }
    }


  }
}
