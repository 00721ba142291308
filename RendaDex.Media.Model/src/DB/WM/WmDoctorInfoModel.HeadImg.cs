namespace RendaDex.Media.Model.DB.WM
{
    public partial class WmDoctorInfoModel
    {
        /// <summary>
        /// The web path of the doctor's photo, kept in Path.
        /// </summary>
        public string HeadImgPath
        {
            get { return Path; }
            set { Path = value; }
        }
    }
}
