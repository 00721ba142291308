using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class WmTvWardRefModel
    {
        ///<summary> 
        ///获取或设置 id
        ///</summary>
        private string id;

        ///<summary> 
        ///获取或设置 playerId
        ///</summary>
        private string playerId;

        ///<summary> 
        ///获取或设置 wardCode
        ///</summary>
        private string wardCode;

        ///<summary> 
        ///获取或设置 roomId
        ///</summary>
        private string roomId;

        ///<summary> 
        ///获取或设置 bedId
        ///</summary>
        private string bedId;

        ///<summary> 
        ///获取或设置 createId
        ///</summary>
        private string createId;

        ///<summary> 
        ///获取或设置 createTime
        ///</summary>
        private DateTime createTime;

        ///<summary> 
        ///获取或设置 modifyId
        ///</summary>
        private string modifyId;

        ///<summary> 
        ///获取或设置 modifyTime
        ///</summary>
        private DateTime modifyTime;

        ///<summary> 
        ///获取或设置 wardName
        ///</summary>
        private string wardName;

        ///<summary> 
        ///获取或设置 room
        ///</summary>
        private string room;

        ///<summary> 
        ///获取或设置 bedName
        ///</summary>
        private string bedName;

        ///<summary> 
        ///获取或设置 playerName
        ///</summary>
        private string playerName;

        ///<summary> 
        ///获取或设置 wardNameAndBedName
        ///</summary>
        private string wardNameAndBedName;

        ///<summary> 
        ///获取或设置 callNumber
        ///</summary>
        private string callNumber;

        ///<summary> 
        ///获取或设置 enable
        ///</summary>
        private string enable;

        /// <summary>
        /// 获取或设置 id
        /// </summary>       
        public string Id
        {
            // Links one player, given by PlayerId and PlayerName, to a ward, a room and a bed,
            // each with an id and a display name. Every property passes straight to its field
            // without checks, so unset strings stay null.
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// 获取或设置 playerId
        /// </summary>       
        public string PlayerId
        {
            get { return playerId; }
            set { playerId = value; }
        }
        /// <summary>
        /// 获取或设置 wardCode
        /// </summary>       
        public string WardCode
        {
            get { return wardCode; }
            set { wardCode = value; }
        }
        /// <summary>
        /// 获取或设置 roomId
        /// </summary>       
        public string RoomId
        {
            get { return roomId; }
            set { roomId = value; }
        }
        /// <summary>
        /// 获取或设置 bedId
        /// </summary>       
        public string BedId
        {
            get { return bedId; }
            set { bedId = value; }
        }
        /// <summary>
        /// 获取或设置 createId
        /// </summary>       
        public string CreateId
        {
            get { return createId; }
            set { createId = value; }
        }
        /// <summary>
        /// 获取或设置 createTime
        /// </summary>       
        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }
        /// <summary>
        /// 获取或设置 modifyId
        /// </summary>       
        public string ModifyId
        {
            get { return modifyId; }
            set { modifyId = value; }
        }
        /// <summary>
        /// 获取或设置 modifyTime
        /// </summary>       
        public DateTime ModifyTime
        {
            get { return modifyTime; }
            set { modifyTime = value; }
        }
        /// <summary>
        /// 获取或设置 wardName
        /// </summary>       
        public string WardName
        {
            get { return wardName; }
            set { wardName = value; }
        }
        /// <summary>
        /// 获取或设置 room
        /// </summary>       
        public string Room
        {
            // Room holds the room's display text, while RoomId holds its id. The two are set
            // independently, and changing one does not update the other.
            get { return room; }
            set { room = value; }
        }
        /// <summary>
        /// 获取或设置 bedName
        /// </summary>       
        public string BedName
        {
            get { return bedName; }
            set { bedName = value; }
        }
        /// <summary>
        /// 获取或设置 playerName
        /// </summary>       
        public string PlayerName
        {
            get { return playerName; }
            set { playerName = value; }
        }
        /// <summary>
        /// 获取或设置 wardNameAndBedName
        /// </summary>       
        public string WardNameAndBedName
        {
            // WardNameAndBedName is stored on its own, not built from WardName and BedName.
            // Changing either of those leaves this value as it was, so all three must be set
            // together.
            get { return wardNameAndBedName; }
            set { wardNameAndBedName = value; }
        }
        /// <summary>
        /// 获取或设置 callNumber
        /// </summary>       
        public string CallNumber
        {
            // CallNumber is a string, so leading zeros and symbols are kept exactly as entered.
            get { return callNumber; }
            set { callNumber = value; }
        }
        /// <summary>
        /// 获取或设置 enable
        /// </summary>       
        public string Enable
        {
            // Enable is a string here, so flag values are compared as text.
            get { return enable; }
            set { enable = value; }
        }
    }
}
