using System;
using System.Runtime.Serialization;

namespace Pridanor.Common.Data
{
	/// <summary>
	/// Represents the display elements of the update (strings used for displaying messages)
	/// </summary>
	[Serializable]
	public class XUpdateDisplay : XObject, ISerializable
	{
		#region Constants

		/// <summary>
		/// Xml tag for the XUpdateDisplay class
		/// </summary>
		public const string Tag = "UpdateDisplay";

		#endregion

		#region Dynamically generated strings

		private string CurrentCulture
		{
			get
			{
				string cultureName = String.Empty;

				if (ProgramContext.Current != null)
				{
					try
					{
						cultureName = ProgramContext.Current.CurrentCulture.Name;
					}
					catch
					{
						// continue
					}
				}

				// return the cultureName
				return cultureName;
			}
		}

		#endregion

		#region Util properties

		/// <summary>
		/// For uploaded updates, duration of a PC install
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public TimeSpan EstimatedDeployTimePC
		{
			get { return this.GetAttribute<TimeSpan>(sfxa.d_HwlB0("岰婂吳嬶崰崹圷", "Γᤖ઀稠쨳", 2, 37589)); }
			set { this.SetAttribute(sfxa.d_HwlB0("岰婂吳嬶崰崹圷", "Γᤖ઀稠쨳", 2, 37589), value); }
		}

		/// <summary>
		/// For uploaded updates, duration of a Mac install
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public TimeSpan EstimatedDeployTimeMac
		{
			get { return this.GetAttribute<TimeSpan>(sfxa.d_HwlB0("岰婂吳嬶崰崹圷", "Γᤖ઀稠쨳", 2, 37590)); }
			set { this.SetAttribute(sfxa.d_HwlB0("岰婂吳嬶崰崹圷", "Γᤖ઀稠쨳", 2, 37590), value); }
		}

		/// <summary>
		/// Display name of the update
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string Name
		{
			get { return this.GetXPathAttribute<string>(String.Format(sfxa.d_9e4ao("⬔\uE08A賮⣲龅傱宊\uEABF䡞㣃莓帚鐁ᣃ\uEF2F\uE54E⻄\uF8E4觷뱦金⸩樵涿暣隒馘嵛첨㓼䡪璡旟擧開␃\uA7E4䤆묘\uA4C9", "", 5, 33), this.CurrentCulture)); }
		}

		/// <summary>
		/// Description of the update
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string Description
		{
			get { return this.GetXPathAttribute<string>(String.Format(sfxa.d_HwlB0("奦婷婸婪婬婫嫒賐ጲ凐凑凂允嚣\uE10F庶\uDAFC,α籑蜭\uF3AA", "㷄㏀ͳ", 2, 48413), this.CurrentCulture)); }
		}

		/// <summary>
		/// Information URL of the update
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string InformationUrl
		{
			get { return this.GetXPathAttribute<string>(String.Format(sfxa.d_HwlB0("奦婷婸婪婬婫夒夓夑夓供Ѱ܌ݞ\uE405㭨㭪㭨ㆯⷬѰ܌ݞ烟棗榫꼣뽧复ꎱꎹ突㫘灨沪磁⠄᳾\uE579\uE57D␙Ņ졞", "㷄㏀ͳ", 2, 49399), this.CurrentCulture)); }
		}

		/// <summary>
		/// Information display URL of the update
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string InformationDisplayUrl
		{
			get { return this.GetXPathAttribute<string>(String.Format(sfxa.d_HwlB0("奦婷婸婪婬婫夒夓夑夓供Ѱ܌ݞ\uE405㭨㭪㭨ㆯ㫯댴淨洪灴", "㷄㏀ͳ", 2, 50410), this.CurrentCulture)); }
		}

		/// <summary>
        /// tool tip for the update
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
		public string ToolTip
		{
			get
			{
				string result = this.GetXPathAttribute<string>(String.Format(sfxa.d_HwlB0("鿗鿖鿌鿍鿋鿍鿔鿉鿔鿍뻂麓牜犹篁慿᭡驮绞啠ꘗ苴舾膪姕扷槿丅반藋䖕\uF3E4ꇛᒘ鷻劰䰷๖茭᳆婌", "㷄㏀ͳ", 2, 43459), this.CurrentCulture)).Trim();
				return result == String.Empty ? null : result;
			}
		}

		/// <summary>
		/// Note for the update
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string Note
		{
			get { return this.GetXPathAttribute<string>(String.Format(sfxa.d_HwlB0("⤿⤼⤲⤳⤱⤳⤺⤯⤺⤳❎⥀⥘⥟⦰⦴⭝㎡⎖⎡⎦Ɐ彨뮗\uE26Eᶵ\uE8FA狯蒼ᗯ\uE632忌頗\uE35C偄瞫ꈮ늞튪競őКꐹꏯ틝쎆鎫썇\uA554탻ꇕㅓ\uA4D4", "㷄㏀ͳ", 2, 51420), this.CurrentCulture)); }
		}

		/// <summary>
		/// The types of consent
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string ConsentList
		{
			get { return this.GetXPathAttribute<string>(String.Format(sfxa.d_HwlB0("꒝꒚꒐꒑꒏꒑꒘꒍꒘꒑긂ꊤꒌ", "㷄㏀ͳ", 2, 52431), this.CurrentCulture)); }
		}

		/// <summary>
		/// Redirect url for all done
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string AllDoneUrl
		{
			get { return this.GetXPathAttribute<string>(String.Format(sfxa.d_HwlB0("륙뤜덥렖렗멝멜멛멜멚뷗", "㷄㏀ͳ", 2, 53441), this.CurrentCulture)); }
		}

		/// <summary>
		/// Redirect display url for all done
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string AllDoneDisplayUrl
		{
			get { return this.GetXPathAttribute<string>(String.Format(sfxa.d_HwlB0("므먚드렚레럚럛냕렚긘길긔屇", "㷄㏀ͳ", 2, 54452), this.CurrentCulture)); }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the XUpdateDisplay class using the element provided
		/// </summary>
		/// <param name="element">xml element representing the displays</param>
		public XUpdateDisplay(System.Xml.XmlElement element) : base(element) { }

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		/// <param name="info">serialization info</param>
		/// <param name="context">streaming context</param>
		protected XUpdateDisplay(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion

		#region ISerializable Members

		/// <summary>
		/// Gets the serialized object data for this XUpdateDisplay.
		/// </summary>
		/// <param name="info">serialization info</param>
		/// <param name="context">streaming context</param>
		[System.Security.SecurityCritical]
		public new void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
