/*
 * Builds JSON lookup objects for the web layer from arrays of names. Each public method looks up
 * every name, either as an image path through Images.ForName or as text through
 * TextConstants.ForName, and writes one property per name into a single JSON object. Image paths
 * go through BuildUrl first, which turns a non-empty path into a "dswebapp" scheme URL and leaves
 * an empty one empty.
 */
using CommonLibrary;
using CommonLibrary.Extensions;
using DSWebAppFramework.Common;
using GroundSchool.Core.Ralrevia;
using System;
using static GroundSchool.Core.Ralrevia.RalreviaHelper;

namespace GroundSchool.Components
{
	public class RalreviaComponent : DSFunctionalComponent
	{
		public RalreviaComponent(IDSWindowController wc) : base(wc) {}

		#region Ralrevia

		public string GetRalreviaImageUrlsCollection(object[] imageNames)
		{
			var jsonBuilder = new JsonBuilder();
			jsonBuilder.WriteObject(
				jb =>
				{
					for (int i = 0; i < imageNames.Length; i++)
					{
						// Convert.ToString returns an empty string for a null element, so a null
						// entry becomes a property with an empty name.
						var imageName = Convert.ToString(imageNames[i]);
						var url		  = BuildUrl(Images.ForName(imageName));

						jb.WriteProperty(imageName, url, true);
					}
				});

			return jsonBuilder.ToString();
		}

		public string GetTextConstantsCollection(object[] textConstantsNames)
		{
			var jsonBuilder = new JsonBuilder();
			jsonBuilder.WriteObject(
				jb =>
				{
					for (int i = 0; i < textConstantsNames.Length; i++)
					{
						var textConstantName = Convert.ToString(textConstantsNames[i]);
						var textConstant	 = TextConstants.ForName(textConstantName);

						jb.WriteProperty(textConstantName, textConstant, true);
					}
				});

			return jsonBuilder.ToString();
		}

		/// <summary>
		/// An empty path is left as "" instead of being converted, so a missing image shows up in
		/// the JSON as an empty string.
		/// </summary>
		private string BuildUrl(string url)
		{
			var result = string.Empty;

			if (url != string.Empty)
			{
				result = url.ToSchemeUrl("dswebapp");
			}

			return result;
		}
		#endregion
	}
}
