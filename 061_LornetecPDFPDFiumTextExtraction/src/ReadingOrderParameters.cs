/*
 * Holds the tuning numbers for reading-order scoring as one immutable bag of floats (and an int
 * base scale), loaded from JSON or built from the declared defaults. Each property carries a
 * DefaultValue and a JsonProperty set to Populate, so a JSON document may name any subset of
 * properties and the rest take their declared value. Instances are made only inside the class,
 * through FromJson or Defaults, and the private setters keep them read-only to other code
 * afterwards.
 */
using System.ComponentModel;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    /// <summary>
    /// Properties can only be set by the JSON deserializer or by the reflection in Defaults, so a
    /// caller that needs different values must pass them in through JSON.
    /// </summary>
    public class ReadingOrderParameters
    {
        /// <summary>
        /// Populate makes a property missing from the JSON get its DefaultValue instead of zero; a
        /// property that is present keeps the JSON value. When written, properties equal to their
        /// default are still included in the output.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(100)]
        public int BaseScale { get; private set; }

        [DefaultValue(500)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float MaximumRenderingOrderPenalty { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(25f)]
        public float MaximumNodeRecencyReward { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(5f)]
        public float MaximumBlockConfigurationPenalty { get; private set; }

        [DefaultValue(400)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float HorizontalBarrierConstantFactor { get; private set; }

        [DefaultValue(400)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float VerticalBarrierConstantFactor { get; private set; }

        [DefaultValue(16.666666f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float SmallDistanceForLikelihoodRatio { get; private set; }

        [DefaultValue(2000)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float LeavingTablesPenalty { get; private set; }

        [DefaultValue(1000)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float DontLetItGoUpInATablePenalty { get; private set; }

        [DefaultValue(100)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float GoingUpPenaltyConstant { get; private set; }

        [DefaultValue(10f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float GoingUpPenaltyMultiple { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(.1f)]
        public float DistancePenaltyScale { get; private set; }

        /// <summary>
        /// Both date penalties, like the Word penalty scale further down, default to 0, so a
        /// document that leaves them out gets the same value as an unset float.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(0f)]
        public float DontGoUpAfterADatePenalty { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(0f)]
        public float DontGoBetweenDatesPenalty { get; private set; }

        [DefaultValue(5000)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float DontLeaveRegionPenalty { get; private set; }

        /// <summary>
        /// This is the only constructor, and it is private with an empty body, so every property
        /// starts at zero until the deserializer or Defaults fills it in.
        /// </summary>
        [JsonConstructor]
        private ReadingOrderParameters()
        {
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(1)]
        public float WeightForHorizontalObstacle { get; private set; }

        [DefaultValue(.25f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float WeightForVerticalObstacle { get; private set; }

        [DefaultValue(.25f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float WeightForVerticalGutterHeight { get; private set; }

        [DefaultValue(.25f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float WeightForVerticalGutterWidth { get; private set; }

        [DefaultValue(.25f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float WeightForVerticalXYCutBounds { get; private set; }

        [DefaultValue(.25f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float WeightForHorizontalXYCutBounds { get; private set; }

        [DefaultValue(.25f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float BarrierOverlapFraction { get; private set; }

        [DefaultValue(4f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float CombineMultipleHorizontalBarrierPower { get; private set; }

        [DefaultValue(4f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float CombineMultipleVerticalBarrierPower { get; private set; }

        [DefaultValue(2)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float HorizontalBarrierPower { get; private set; }

        [DefaultValue(2)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float VerticalBarrierPower { get; private set; }

        [DefaultValue(10f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float HorizontalBarrierScaleFactor { get; private set; }

        [DefaultValue(20f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float VerticalBarrierScaleFactor { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(4)]
        public float InTableRenderingOrderMultiple { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(.9f)]
        public float GlobalRenderingOrderPenaltyFactor { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(5)]
        public float BlockConfigurationSmoothnessScale { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(4)]
        public float BlockConfigurationPenaltyScaleFactor { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(.5f)]
        public float GoingUpPenaltyPower { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(1)]
        public float DistancePenaltyRelativeWeight { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(.5f)]
        public float DistancePenaltyRegularizationPower { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(.5f)]
        public float DistancePenaltyConstant { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(0f)]
        public float MicrosoftWordRenderingOrderPenaltyScale { get; private set; }

        /// <summary>
        /// Parses through the Lornetec.Json extension method into the private constructor and
        /// private setters, filling every property the text omits from its DefaultValue. For
        /// example, input that sets only BaseScale to 50 yields BaseScale 50 and
        /// DontLeaveRegionPenalty 5000.
        /// </summary>
        public static ReadingOrderParameters FromJson(string jsonStr)
        {
            return jsonStr.FromJson<ReadingOrderParameters>();
        }

        /// <summary>
        /// Writes every property, defaults included, so the text can be passed back to FromJson to
        /// rebuild an object with equal values.
        /// </summary>
        public string ToJsonString()
        {
            return this.ToJson();
        }

        /// <summary>
        /// Builds the defaults without JSON by copying each property's DefaultValue into a fresh
        /// instance through reflection, so the attributes stay the single place where default
        /// numbers are declared.
        /// </summary>
        public static ReadingOrderParameters Defaults()
        {
            var defaultType = typeof(ReadingOrderParameters);
            // The private constructor is reachable here because this code is inside the class; it
            // leaves every property at zero before the loop runs.
            var defaultParameters = new ReadingOrderParameters();

            // GetProperties returns the public properties, and reflection can call their private
            // setters through SetValue.
            foreach (var field in defaultType.GetProperties())
            {
                // Looks only at attributes declared on the property itself, not on anything it
                // inherits.
                var attributes =
                    (DefaultValueAttribute[]) field.GetCustomAttributes(typeof(DefaultValueAttribute), false);

                // A property without a DefaultValue is skipped and keeps the zero set by the
                // constructor.
                if (attributes.Length > 0)
                {
                    // Only the first attribute is used; for example, the 2000 on
                    // LeavingTablesPenalty is written straight into that property.
                    field.SetValue(defaultParameters, attributes[0].Value);
                }
            }

            return defaultParameters;
        }
    }
}
