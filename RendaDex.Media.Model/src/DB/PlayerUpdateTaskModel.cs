/*
 * Holds one player update task record as private fields behind plain get and set properties,
 * marked serializable and with no logic of its own. Every string starts as an empty string instead
 * of null and State starts at 0. CreateTime and FinishTime each read the local clock when the
 * object is built, so FinishTime matches CreateTime until it is assigned.
 */
using System;
namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class PlayerUpdateTaskModel
    {
      /// <summary>
      /// Does nothing beyond the field initializers, which still run. It gives serializers and
      /// object initializers a public parameterless way to create instances.
      /// </summary>
      public PlayerUpdateTaskModel()
      {

      }
      private string id = string.Empty;
      public string Id
      {
          get { return id; }
          set { id = value; }
      }
      private string mac = string.Empty;
      public string Mac
      {
          get { return mac; }
          set { mac = value; }
      }
      private string packageName = string.Empty;
      public string PackageName
      {
          get { return packageName; }
          set { packageName = value; }
      }
      private DateTime createTime = DateTime.Now;
      public DateTime CreateTime
      {
          get { return createTime; }
          set { createTime = value; }
      }
      private DateTime finishTime = DateTime.Now;
      public DateTime FinishTime
      {
          get { return finishTime; }
          set { finishTime = value; }
      }
      private int state = 0;
      public int State
      {
          get { return state; }
          set { state = value; }
      }
      private string remark = string.Empty;
      public string Remark
      {
          get { return remark; }
          set { remark = value; }
      }
      private string bak0 = string.Empty;
      public string Bak0
      {
          get { return bak0; }
          set { bak0 = value; }
      }
      private string bak1 = string.Empty;
      public string Bak1
      {
          get { return bak1; }
          set { bak1 = value; }
      }
      private string bak2 = string.Empty;
      public string Bak2
      {
          get { return bak2; }
          set { bak2 = value; }
      }
      // FIELD: playerName
      private string playerName = string.Empty;
      public string PlayerName
      {
          get { return playerName; }
          set { playerName = value; }
      }
    }
}
