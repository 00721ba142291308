/*
 * The display form of an online record, with player name, log date and online time all held as
 * strings.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class PlayerOnlineResultModel
    {
        public string PlayerName { get; set; }
        public string LogDate { get; set; }
        public string OnlineTime { get; set; }
    }
}
