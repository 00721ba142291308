/*
 * Links a user id to a ward code under its own row id; nothing checks that either side exists or
 * that pairs are unique.
 */
namespace RendaDex.Media.Model.DB.WM
{
  public class WmWardUserRefModel
  {

    private string id;

    private string userId;

    private string wardCode;

    public string Id
    {
      get { return id; }
      set { id = value; }
    }

    public string UserId
    {
      get { return userId; }
      set { userId = value; }
    }

    public string WardCode
    {
      get { return wardCode; }
      set { wardCode = value; }
    }


  }
}
