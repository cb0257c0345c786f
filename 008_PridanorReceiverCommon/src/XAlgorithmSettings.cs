/*
 * Holds numeric tuning values for a segmenter regression as typed properties stored as attributes
 * by the XObject base class, so the values travel with the XML element the object wraps. Each
 * getter calls GetAttribute with a fixed dotted key and a type argument, and the matching setter
 * calls SetAttribute with the same key. Two preset methods assign all thirty properties in one
 * pass. The object is built either from an XmlElement or through .NET binary serialization, and
 * both paths hand their input straight to the base class.
 */
using Pridanor.Common;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Binary serialization goes through the protected constructor and GetObjectData below, and
    /// both pass everything to XObject. Apart from the Tag constant, this class keeps no fields, so
    /// any value that must be persisted has to go through SetAttribute.
    /// </summary>
    [Serializable]
	public class XAlgorithmSettings : XObject, ISerializable
	{
        #region Xml Element
        /// <summary>
        /// Field name for the XObject as an Xml Element
        /// </summary>
        public const string Tag = "AlgorithmSettings";
        #endregion

        #region PridanorSegmenter Regression Attributes

        /// <summary>
        /// The getter reads the value back with GetAttribute&lt;double&gt;, so the key and the type
        /// argument must agree with what the setter stores. Every getter and setter pair in this
        /// region uses one key string for both calls.
        /// </summary>
        [XmlAttribute]
        public double MaxSlope
        {
            get
            {
                return GetAttribute<double>("1.3.4.1");
            }
            set
            {
                SetAttribute("1.3.4.1", value);
            }
        }

		[XmlAttribute]
		public double MinSlope
		{
			get
			{
				return GetAttribute<double>("1.3.4.1");
			}
			set
			{
				SetAttribute("1.3.4.1", value);
			}
		}

        [XmlAttribute]
        public double MinBaseLine
        {
            get
            {
                return GetAttribute<double>("1.3.4.1");
            }
            set
            {
                SetAttribute("1.3.4.1", value);
            }
        }

        [XmlAttribute]
        public double MaxBaseLine
        {
            get
            {
                return GetAttribute<double>("1.3.4.1");
            }
            set
            {
                SetAttribute("1.3.4.1", value);
            }
        }

       	/// <summary>
       	/// The assumed baseline presets rise in steps: 15000, 30000 and 45000 in the Gen4 preset,
       	/// and 25000, 35000 and 45000 in the SevenPlus preset.
       	/// </summary>
       	[XmlAttribute]
		public double LowAssumedBaseLine
		{
			get
			{
				return GetAttribute<double>("1.3.5.5");
			}
			set
			{
				SetAttribute("1.3.5.5", value);
			}
		}

		[XmlAttribute]
		public double MidAssumedBaseLine
		{
			get
			{
				return GetAttribute<double>("1.3.5.5");
			}
			set
			{
				SetAttribute("1.3.5.5", value);
			}
		}

		[XmlAttribute]
		public double HighAssumedBaseLine
		{
			get
			{
				return GetAttribute<double>("1.3.5.6");
			}
			set
			{
				SetAttribute("1.3.5.6", value);
			}
		}

        /// <summary>
        /// Both presets set the upper and maximum-upward values to 1.1 and the lower and
        /// maximum-downward values to 0.9, so the two sides sit either side of 1.
        /// </summary>
        [XmlAttribute]
        public double UpperAdjustBoundPercent
        {
            get
            {
                return GetAttribute<double>("1.3.4.4");
            }
            set
            {
                SetAttribute("1.3.4.4", value);
            }
        }

        [XmlAttribute]
        public double LowerAdjustBoundPercent
        {
            get
            {
                return GetAttribute<double>("1.3.4.4");
            }
            set
            {
                SetAttribute("1.3.4.4", value);
            }
        }

        [XmlAttribute]
        public double MaxUpwardAdjustPercent
        {
            get
            {
                return GetAttribute<double>("1.3.4.4");
            }
            set
            {
                SetAttribute("1.3.4.4", value);
            }
        }

        [XmlAttribute]
        public double MaxDownwardAdjustPercent
        {
            get
            {
                return GetAttribute<double>("1.3.4.4");
            }
            set
            {
                SetAttribute("1.3.4.4", value);
            }
        }

		/// <summary>
		/// In both presets the alpha values fall as the noise level rises: 0.5 light, 0.3 medium
		/// and 0.1 heavy. SignalAlpha is much smaller, at 0.0025.
		/// </summary>
		[XmlAttribute]
		public double LightNoiseAlpha
		{
			get
			{
				return GetAttribute<double>("1.3.4.2");
			}
			set
			{
				SetAttribute("1.3.4.2", value);
			}
		}

		[XmlAttribute]
		public double MediumNoiseAlpha
		{
			get
			{
				return GetAttribute<double>("1.3.4.2");
			}
			set
			{
				SetAttribute("1.3.4.2", value);
			}
		}

		[XmlAttribute]
		public double HeavyNoiseAlpha
		{
			get
			{
				return GetAttribute<double>("1.3.4.2");
			}
			set
			{
				SetAttribute("1.3.4.2", value);
			}
		}

		[XmlAttribute]
		public double SignalAlpha
		{
			get
			{
				return GetAttribute<double>("1.3.4.2");
			}
			set
			{
				SetAttribute("1.3.4.2", value);
			}
		}

		/// <summary>
		/// In both presets the thresholds rise with the noise level: 0.04, 0.06 and 0.08.
		/// </summary>
		[XmlAttribute]
		public double LightNoiseThreshold
		{
			get
			{
				return GetAttribute<double>("1.3.4.3");
			}
			set
			{
				SetAttribute("1.3.4.3", value);
			}
		}

		[XmlAttribute]
		public double MediumNoiseThreshold
		{
			get
			{
				return GetAttribute<double>("1.3.4.3");
			}
			set
			{
				SetAttribute("1.3.4.3", value);
			}
		}

		[XmlAttribute]
		public double HeavyNoiseThreshold
		{
			get
			{
				return GetAttribute<double>("1.3.4.3");
			}
			set
			{
				SetAttribute("1.3.4.3", value);
			}
		}

		/// <summary>
		/// Both presets set the minimum and maximum counts to 10000 and 600000.
		/// </summary>
		[XmlAttribute]
		public double MinCountsForCountsAberration
		{
			get
			{
				return GetAttribute<double>("1.3.5.5");
			}
			set
			{
				SetAttribute("1.3.5.5", value);
			}
		}

		[XmlAttribute]
		public double MaxCountsForCountsAberration
		{
			get
			{
				return GetAttribute<double>("1.3.5.5");
			}
			set
			{
				SetAttribute("1.3.5.5", value);
			}
		}

		/// <summary>
		/// The int properties read through GetAttribute&lt;int&gt;, and the setter passes an int
		/// value. Changing one of them to double means changing the property type and the getter's
		/// type argument together.
		/// </summary>
		[XmlAttribute]
		public int MaxAllowedCountsAberration
		{
			get
			{
				return GetAttribute<int>("1.3.4.4");
			}
			set
			{
				SetAttribute("1.3.4.4", value);
			}
		}

		/// <summary>
		/// Both presets set this search window and the absolute del-res window to 61, and the
		/// matching allowed-aberration limits to 6.
		/// </summary>
		[XmlAttribute]
		public int CountAberrationSearchWindow
		{
			get
			{
				return GetAttribute<int>("1.3.4.4");
			}
			set
			{
				SetAttribute("1.3.4.4", value);
			}
		}

		[XmlAttribute]
		public int MaxAllowedAbsoluteDelResAberration
		{
			get
			{
				return GetAttribute<int>("1.3.4.6");
			}
			set
			{
				SetAttribute("1.3.4.6", value);
			}
		}

		[XmlAttribute]
		public int AbsDelResAberrationSearchWindow
		{
			get
			{
				return GetAttribute<int>("1.3.4.6");
			}
			set
			{
				SetAttribute("1.3.4.6", value);
			}
		}

		/// <summary>
		/// Both presets set this threshold and AbsResThreshold to 60000.
		/// </summary>
		[XmlAttribute]
		public double AbsDelResThreshold
		{
			get
			{
				return GetAttribute<double>("1.3.4.4");
			}
			set
			{
				SetAttribute("1.3.4.4", value);
			}
		}

		[XmlAttribute]
		public double AbsResThreshold
		{
			get
			{
				return GetAttribute<double>("1.3.4.3");
			}
			set
			{
				SetAttribute("1.3.4.3", value);
			}
		}

		/// <summary>
		/// In both presets this offset and MaxDiffAllowedInCullTest are 30,
		/// MinBGDeltaRequiredForOrdinaryRegression is 10 and MaxAllowedErrorInLinearFitTest is 40.
		/// </summary>
		[XmlAttribute]
		public int ManualBGBackDateOffset
		{
			get
			{
				return GetAttribute<int>("1.3.4.4");
			}
			set
			{
				SetAttribute("1.3.4.4", value);
			}
		}

		[XmlAttribute]
		public int MaxDiffAllowedInCullTest
		{
			get
			{
				return GetAttribute<int>("1.3.4.4");
			}
			set
			{
				SetAttribute("1.3.4.4", value);
			}
		}

		[XmlAttribute]
		public int MinBGDeltaRequiredForOrdinaryRegression
		{
			get
			{
				return GetAttribute<int>("1.3.4.4");
			}
			set
			{
				SetAttribute("1.3.4.4", value);
			}
		}

		[XmlAttribute]
		public int MaxAllowedErrorInLinearFitTest
		{
			get
			{
				return GetAttribute<int>("1.3.4.5");
			}
			set
			{
				SetAttribute("1.3.4.5", value);
			}
		}
		#endregion

		/// <summary>
		/// Assigns every property through its setter, so each value goes into the XObject attribute
		/// store rather than into a field. Calling this after building the object from an element
		/// sets each property again. It differs from SetSevenPlusPredefinedValues only in the slope
		/// and baseline values: slope runs from 300 to 1400 here against 150 to 800 there, and
		/// baseline from 0 to 60000 against 15000 to 55000.
		/// </summary>
		public void SetGen4PredefinedValues()
		{
			MaxSlope = 1400;
			MinSlope = 300;
			MinBaseLine = 0;
			MaxBaseLine = 60000;
			LowAssumedBaseLine = 15000;
			MidAssumedBaseLine = 30000;
			HighAssumedBaseLine = 45000;
			UpperAdjustBoundPercent = 1.1;
			LowerAdjustBoundPercent = 0.9;
			MaxUpwardAdjustPercent = 1.1;
			MaxDownwardAdjustPercent = 0.9;
			LightNoiseAlpha = 0.5;
			MediumNoiseAlpha = 0.3;
			HeavyNoiseAlpha = 0.1;
			SignalAlpha = 0.0025;
			LightNoiseThreshold = 0.04;
			MediumNoiseThreshold = 0.06;
			HeavyNoiseThreshold = 0.08;
			MinCountsForCountsAberration = 10000;
			MaxCountsForCountsAberration = 600000;
			MaxAllowedCountsAberration = 6;
			CountAberrationSearchWindow = 61;
			MaxAllowedAbsoluteDelResAberration = 6;
			AbsDelResAberrationSearchWindow = 61;
			AbsDelResThreshold = 60000;
			AbsResThreshold = 60000;
			ManualBGBackDateOffset = 30;
			MaxDiffAllowedInCullTest = 30;
			MinBGDeltaRequiredForOrdinaryRegression = 10;
			MaxAllowedErrorInLinearFitTest = 40;
		}

		/// <summary>
		/// Makes the same thirty assignments in the same order as the Gen4 preset, with different
		/// slope and baseline values. Neither preset calls the other, so a newly added property
		/// must be added to both lists.
		/// </summary>
		public void SetSevenPlusPredefinedValues()
		{
			MaxSlope = 800;
			MinSlope = 150;
			MinBaseLine = 15000;
			MaxBaseLine = 55000;
			LowAssumedBaseLine = 25000;
			MidAssumedBaseLine = 35000;
			HighAssumedBaseLine = 45000;
			UpperAdjustBoundPercent = 1.1;
			LowerAdjustBoundPercent = 0.9;
			MaxUpwardAdjustPercent = 1.1;
			MaxDownwardAdjustPercent = 0.9;
			LightNoiseAlpha = 0.5;
			MediumNoiseAlpha = 0.3;
			HeavyNoiseAlpha = 0.1;
			SignalAlpha = 0.0025;
			LightNoiseThreshold = 0.04;
			MediumNoiseThreshold = 0.06;
			HeavyNoiseThreshold = 0.08;
			MinCountsForCountsAberration = 10000;
			MaxCountsForCountsAberration = 600000;
			MaxAllowedCountsAberration = 6;
			CountAberrationSearchWindow = 61;
			MaxAllowedAbsoluteDelResAberration = 6;
			AbsDelResAberrationSearchWindow = 61;
			AbsDelResThreshold = 60000;
			AbsResThreshold = 60000;
			ManualBGBackDateOffset = 30;
			MaxDiffAllowedInCullTest = 30;
			MinBGDeltaRequiredForOrdinaryRegression = 10;
			MaxAllowedErrorInLinearFitTest = 40;
		}

		/// <summary>
		/// Passes the element to XObject unchanged and does no work of its own. Property values are
		/// reached only through the base attribute accessors.
		/// </summary>
		public XAlgorithmSettings(System.Xml.XmlElement element)
		    : base(element)
		{

		}

        /// <summary>
        /// FOR SERIALIZABLE: XAlgorithmSettings Protected constructor used for de serialization
        /// </summary>
        protected XAlgorithmSettings(SerializationInfo info, StreamingContext context): base(info, context)
        {

        }

        /// <summary>
        /// Adds nothing beyond the base call, which fits with all values living in the base
        /// attribute store. A new field added to this class would have to be written here and read
        /// back in the protected constructor.
        /// </summary>
        [SecurityCritical]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
	}

}
