/*
 * Summarises one questionnaire, with state, check state and a count held as integers.
 * LastPublishTime is a string but ModifyTime a DateTime, so only ModifyTime can be compared as a
 * time without parsing.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{   
    public partial class QuestionnaireModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int State { get; set; }
        public int CheckState { get; set; }
        public int Count { get; set; }
        public string OrderNo { get; set; }
        public string LastPublishTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string LastPublishName { get; set; }
        public string ModifyName { get; set; }
        public string WardName { get; set; }
        public string CheckWord { get; set; }
    }  
}
