/*
 * Describes one server entry: id, name, IP address and port, an integer type, a protocol string, a
 * publish path, an order number, an integer enable flag, and creator and modifier ids with times.
 */
using System;


namespace RendaDex.Media.Model.DB.WM
{
  public class WmServerModel
  {

    private string id;

    private string name;

    /// <summary>
    /// The address is a string and is not parsed or checked for format.
    /// </summary>
    private string ip;

    /// <summary>
    /// An int, so any value is accepted, including ones outside the 0 to 65535 port range.
    /// </summary>
    private int port;

    private int type;

    private string protocol;

    private string publishPath;

    private int orderNo;

    /// <summary>
    /// An int rather than a bool, so values other than 0 and 1 are stored as given; it starts at 0.
    /// </summary>
    private int enable;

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

    public string Ip
    {
      get { return ip; }
      set { ip = value; }
    }

    public int Port
    {
      get { return port; }
      set { port = value; }
    }

    public int Type
    {
      get { return type; }
      set { type = value; }
    }

    public string Protocol
    {
      get { return protocol; }
      set { protocol = value; }
    }

    public string PublishPath
    {
      get { return publishPath; }
      set { publishPath = value; }
    }

    public int OrderNo
    {
      get { return orderNo; }
      set { orderNo = value; }
    }

    public int Enable
    {
      get { return enable; }
      set { enable = value; }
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
