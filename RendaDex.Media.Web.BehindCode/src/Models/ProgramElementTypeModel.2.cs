/*
 * A data class for one program element type. It holds Id, Type, Image and Title strings that start
 * empty, and a Visible flag that starts false.
 */
using System;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Web.BehindCode.Models
{
    public class ProgramElementTypeModel
    {

        private string id = string.Empty;
        /// <summary>
        /// Id
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string type = string.Empty;
        /// <summary>
        /// Type
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        private string image = string.Empty;
        /// <summary>
        /// Image
        /// </summary>
        public string Image
        {
            get { return image; }
            set { image = value; }
        }

        private string title = string.Empty;
        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }


        /// <summary>
        /// Defaults to false until a caller sets it.
        /// </summary>
        private bool visible = false;
        /// <summary>
        /// Visable
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }


    }
}
