/*
 * Serializes figures as anonymous {Id, Name, Url} objects whose Url is the file path converted for
 * the given scheme; the list form keeps the input order.
 */
using System.Collections.Generic;
using System.Linq;
using CommonLibrary.Extensions;

namespace GroundSchool.Core.DataModels
{
    public partial class Image
    {
        /// <summary>{Id, Name, Url} with the file's URL in the scheme.</summary>
        public static string GetReferenceImageJson(Image image, string scheme) => Reference(image, scheme).ToJson();

        public static string GetReferenceImageListJson(IEnumerable<Image> images, string scheme) => images.Select(i => Reference(i, scheme)).ToList().ToJson();

        static object Reference(Image i, string scheme) => new { i.Id, i.Name, Url = i.FilePath.ToSchemeUrl(scheme) };
    }
}
