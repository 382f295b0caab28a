/*
 * Gives access to the content's figures; Instance returns a new object on each read, so no state
 * is kept between uses.
 */
using System.Collections.Generic;
using GroundSchool.Core.DataModels;

namespace GroundSchool.Core
{
    /// <summary>The figures of the current group's content.</summary>
    public partial class ReferenceImagesCollection
    {
        public static ReferenceImagesCollection Instance => new ReferenceImagesCollection();

        public IEnumerable<Image> AllImages => Image.GetAll();
    }
}
