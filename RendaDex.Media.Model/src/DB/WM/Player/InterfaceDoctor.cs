/*
 * Wraps a single DoctorInfo record, which stays null until a caller assigns one.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceDoctor
    {
        private DoctorInfo doctorInfo;
        public DoctorInfo DoctorInfo
        {
            get { return doctorInfo; }
            set { doctorInfo = value; }
        }
    }
}
