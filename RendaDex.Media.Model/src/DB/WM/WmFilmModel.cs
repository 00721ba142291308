/*
 * Holds one film row: id, category id, name, ids of its icon and film resources, a location, cast,
 * director, year, introduction, an enable flag, a play count, a play time, an order number, and
 * creator and modifier ids with their times. Every member is a plain field behind a pass-through
 * property with no checks. Strings start as null and DateTime fields start as DateTime.MinValue
 * until assigned.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{

  public class WmFilmModel
  {

    private string id;

    private string vodCateId;

    private string filmName;

    /// <summary>
    /// Holds a resource id, not a path; FilmRescourceId likewise.
    /// </summary>
    private string iconRescourceId;

    private string filmRescourceId;

    private string location;

    private string star;

    private string director;

    private string year;

    private string introduction;

    /// <summary>
    /// The enable flag is a string, not a bool, so any text is accepted and can only be compared as
    /// text.
    /// </summary>
    private string enable;

    /// <summary>
    /// Also a string, so the count cannot be incremented without parsing.
    /// </summary>
    private string playCount;

    private DateTime playTime;

    /// <summary>
    /// String order numbers sort as text: "10" comes before "9".
    /// </summary>
    private string orderNo;

    private string createId;

    private DateTime createTime;

    private string modifyId;

    private DateTime modifyTime;

    public string Id
    {
      get { return id; }
      set { id = value; }
    }

    public string VodCateId
    {
      get { return vodCateId; }
      set { vodCateId = value; }
    }

    public string FilmName
    {
      get { return filmName; }
      set { filmName = value; }
    }

    public string IconRescourceId
    {
      get { return iconRescourceId; }
      set { iconRescourceId = value; }
    }

    public string FilmRescourceId
    {
      get { return filmRescourceId; }
      set { filmRescourceId = value; }
    }

    public string Location
    {
      get { return location; }
      set { location = value; }
    }

    public string Star
    {
      get { return star; }
      set { star = value; }
    }

    public string Director
    {
      get { return director; }
      set { director = value; }
    }

    public string Year
    {
      get { return year; }
      set { year = value; }
    }

    public string Introduction
    {
      get { return introduction; }
      set { introduction = value; }
    }

    public string Enable
    {
      get { return enable; }
      set { enable = value; }
    }

    public string PlayCount
    {
      get { return playCount; }
      set { playCount = value; }
    }

    public DateTime PlayTime
    {
      get { return playTime; }
      set { playTime = value; }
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


  }
}
