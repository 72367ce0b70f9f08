/*
 * Wraps one extraction alternative as a rectangle on a page image. It converts between the
 * alternative's line coordinates, stored as fractions of the page, and pixels by multiplying with
 * the image width and height given to the constructor. Setting X, Y, Width or Height writes back
 * to the first word of the alternative's line, clamped so the box stays inside the page. Header,
 * Color, G and the grid color are worked out on every read from the parent viewer's header type,
 * the alternative's validation flags and its confidence against the extraction result's upper and
 * lower minimums. Changing the description value or the confidence marks the parent's page as not
 * confirmed.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActZoneSelection.Settings;

namespace CyteNix.Data.ZoneSelection.ImageViewerViewModels
{
    public class SelectionZoneZ
    {
        private bool isSelected;
        private bool isSearchExistingField;

        /// <summary>
        /// Only Id is assigned here; the alternative, result, settings and parent stay unset, and
        /// every getter that reads them needs them.
        /// </summary>
        public SelectionZoneZ() { Id = Guid.NewGuid(); }

        public SelectionZoneZ(double imgWidth, double imgHeight, IAlternative item, IExtractionResult extractionResult, ZoneSelectionSettings settings, ValidationPage activePage, bool isSearchResult, ImageViewerViewModelZ parent)
        {
            ImgWidth = imgWidth;
            ImgHeight = imgHeight;
            CurrentAlternative = item;
            ActivePage = activePage;
            ExtractionResult = extractionResult;
            Parent = parent;
            Settings = settings;
            // A search-result zone takes its own branch in every derived member: an empty header,
            // no description visibility, Wl false, and the search-result color codes.
            if (isSearchResult) SearchResultVisibility = true;
            Id = Guid.NewGuid(); 
        }

        public Guid Id { get; set; }
        [JsonIgnore]
        private ImageViewerViewModelZ Parent { get; set; }
        [JsonIgnore]
        private IAlternative CurrentAlternative { get; set; }
        [JsonIgnore]
        private IExtractionResult ExtractionResult { get; set; }
        [JsonIgnore]
        private ZoneSelectionSettings Settings { get; set; }
        [JsonIgnore]
        private ValidationPage ActivePage { get; set; }

        internal IAlternative GetCurrentAlternative() => CurrentAlternative;
        internal IExtractionResult GetExtractionResult() => ExtractionResult;
        internal ValidationPage GetActiveValidationPage() => ActivePage;
        private double ImgWidth { get; set; }
        private double ImgHeight { get; set; }
        /// <summary>
        /// Empty for search-result zones. Otherwise the parent's ZoneHeaderType picks the text:
        /// Preview shows the same description text as DescriptionValue, and any other enum value
        /// throws.
        /// </summary>
        public string Header
        {
            get
            {
                if (!SearchResultVisibility)
                {
                    return Parent.ZoneHeaderType switch
                    {
                        ZoneHeaderTypes.DescriptionValue => CurrentAlternative.DescriptionValue ?? "",
                        ZoneHeaderTypes.FieldName => ExtractionResult.ExtractionField.Name,
                        ZoneHeaderTypes.NoHeader => "",
                        ZoneHeaderTypes.Preview => CurrentAlternative.DescriptionValue ?? "",
                        _ => throw new Exception("Unhandled ZoneHeaderType: " + Parent.ZoneHeaderType.ToString()),
                    };
                }
                return "";
            }
        }

        [JsonIgnore]
        public string DescriptionValue
        {
            set
            {
                // Only a real change has an effect: it clears the parent's page confirmation and
                // also records the new text as the grandparent's LastRefusalGround. Assigning the
                // same text does nothing.
                if (value != CurrentAlternative.DescriptionValue)
                {
                    Parent.IsPageConfirmed = false;
                    CurrentAlternative.DescriptionValue = value;
                    Parent.Parent.LastRefusalGround = value;
                }
            }
        }

        /// <summary>
        /// True only in Preview header mode when the alternative's confidence reaches the threshold
        /// chosen by the settings. For example, with LowerConfidence and a lower minimum of 0.6,
        /// confidence 0.7 shows the value and 0.5 hides it. NoConfidence and unknown levels give 0,
        /// so any non-negative confidence passes.
        /// </summary>
        public bool GetDescriptionValueVisibility()
        {
            if (!SearchResultVisibility)
            {
                double confidenceThreshold = Settings.ValidConfidenceLevel switch
                {
                    ValidConfidenceLevels.UpperConfidence => ExtractionResult.ValidationMinConfidenceUpper,
                    ValidConfidenceLevels.LowerConfidence => ExtractionResult.ValidationMinConfidenceLower,
                    ValidConfidenceLevels.NoConfidence => 0,
                    _ => 0,
                };
                return Parent.ZoneHeaderType == ZoneHeaderTypes.Preview && CurrentAlternative.Confidence >= confidenceThreshold;
            }
            return false;
        }
        [JsonIgnore]
        public bool Wl
        {
            get
            {
                // True only for non-search zones whose extraction field name starts with "WL_";
                // the comparison is case-sensitive.
                return !SearchResultVisibility && ExtractionResult.ExtractionField.Name.StartsWith("WL_");
            }
        }

        private bool SearchResultVisibility { get; set; }
        public bool GetSearchResultVisibility() => SearchResultVisibility;

        /// <summary>
        /// Pixel X is the line's fractional Left times the image width, and a zone without a line
        /// reports 0. For example, width 1000 and Left 0.25 give 250.
        /// </summary>
        public virtual double X
        {
            get
            {
                if (CurrentAlternative.Line is null)
                {
                    return 0;
                }
                return ImgWidth * CurrentAlternative.Line.Left;
            }
            // Stores value divided by ImgWidth on the first word. Negative values become 0, and
            // the right edge is kept on the page: with width 1000 and line width 0.2, setting 900
            // gives 0.9 + 0.2 > 1, so Left becomes 0.8.
            set
            {
                if (value < 0) CurrentAlternative.Line.Words.First().Left = 0;
                else if (value / ImgWidth + CurrentAlternative.Line.Width > 1) CurrentAlternative.Line.Words.First().Left = 1 - CurrentAlternative.Line.Width;
                else CurrentAlternative.Line.Words.First().Left = value / ImgWidth;
            }
        }

        public virtual double Y
        {
            get
            {
                if (CurrentAlternative.Line is null)
                {
                    return 0;
                }
                return ImgHeight * CurrentAlternative.Line.Top;
            }
            // Same clamping as X, vertically: a negative value gives Top 0, and a box that would
            // pass the bottom is pulled up to 1 minus the line height.
            set
            {
                if (value < 0) CurrentAlternative.Line.Words.First().Top = 0;
                else if (value / ImgHeight + CurrentAlternative.Line.Height > 1) CurrentAlternative.Line.Words.First().Top = 1 - CurrentAlternative.Line.Height;
                else CurrentAlternative.Line.Words.First().Top = value / ImgHeight;
            }
        }

        public double Width
        {
            get
            {
                if (CurrentAlternative.Line is null)
                {
                    return 0;
                }
                return ImgWidth * CurrentAlternative.Line.Width;
            }
            // The stored width is capped so Left plus width stays within 1. For example, with Left
            // 0.7 and image width 1000, setting 500 stores min(0.5, 0.3), which is 0.3.
            set
            {
                CurrentAlternative.Line.Words.First().Width = Math.Min(value / ImgWidth, 1 - CurrentAlternative.Line.Left);
            }
        }

        public double Height
        {
            get
            {
                if (CurrentAlternative.Line is null)
                {
                    return 0;
                }
                return ImgHeight * CurrentAlternative.Line.Height;
            }
            // The height is capped against Top in the same way as Width is capped against Left.
            set
            {
                CurrentAlternative!.Line.Words[0].Height = Math.Min(value / ImgHeight, 1 - CurrentAlternative.Line.Top);
            }
        }

        public bool GetIsSelected()
        {
            return isSelected;
        }
        public string GetText()
        {
            return CurrentAlternative.Value;
        }
        public string GetDescriptionValue() => CurrentAlternative.DescriptionValue;

        [JsonIgnore]
        public bool IsSelected
        {
            set
            {
                isSelected = value;
            }
        }
        public bool IsActive { get; set; }

        [JsonIgnore]
        public double Confidence
        {
            set
            {
                CurrentAlternative.Confidence = value;
                Parent.IsPageConfirmed = false;
            }
        }
        public bool IsSearchExistingField
        {
            set
            {
                isSearchExistingField = value;
            }
        }
        public bool GetIsSearchExistingField() => isSearchExistingField;

        /// <summary>
        /// Search zones give "srg" when selected and "sr" otherwise. Other zones give "green" while
        /// selected or active. After that, an alternative that is invalid or flagged as an
        /// overlapping zone gives "r", and confidence is compared with the upper minimum, then the
        /// lower one. For example, with upper 0.9 and lower 0.6, confidence 0.95 gives "g", 0.7
        /// gives "b" and 0.4 gives "o".
        /// </summary>
        public string Color
        {
            get
            {
                if (SearchResultVisibility)
                {
                    return isSelected ? "srg" : "sr";
                }
                if (isSelected || IsActive)
                {
                    return "green";
                }
                if (!CurrentAlternative.IsValidationValid || CurrentAlternative.IsValidationZoneInvalid) return "r";
                if (CurrentAlternative.Confidence >= ExtractionResult.ValidationMinConfidenceUpper) return "g";
                if (CurrentAlternative.Confidence >= ExtractionResult.ValidationMinConfidenceLower) return "b";
                if (CurrentAlternative.Confidence < ExtractionResult.ValidationMinConfidenceLower) return "o";
                return "g";  // we should never get here, but just in case we'll return 'green'
            }
        }
        /// <summary>
        /// Uses the same ladder as Color but skips the selection step. Search zones give "oe" when
        /// they match an existing field and "o" otherwise.
        /// </summary>
        public string GetGridColor()
        {
            if (SearchResultVisibility)
            {
                return (!isSearchExistingField) ? "o" : "oe";
            }
            if (!CurrentAlternative.IsValidationValid || CurrentAlternative.IsValidationZoneInvalid) return "r";
            if (CurrentAlternative.Confidence >= ExtractionResult.ValidationMinConfidenceUpper) return "g";
            if (CurrentAlternative.Confidence >= ExtractionResult.ValidationMinConfidenceLower) return "b";
            if (CurrentAlternative.Confidence < ExtractionResult.ValidationMinConfidenceLower) return "o";
            return "g";  // we should never get here, but just in case we'll return 'green'
        }
        /// <summary>
        /// Follows the same order as GetGridColor, coded G0 to G4: G0 for search results, G1 for
        /// invalid or overlapping zones, G2 to G4 by confidence band, and G9 when no comparison
        /// holds.
        /// </summary>
        public string G
        {
            get
            {
                if (SearchResultVisibility) return "G0";
                if (CurrentAlternative.IsValidationValid == false || CurrentAlternative.IsValidationZoneInvalid) return "G1";
                if (CurrentAlternative.Confidence >= ExtractionResult.ValidationMinConfidenceUpper) return "G2";
                if (CurrentAlternative.Confidence >= ExtractionResult.ValidationMinConfidenceLower) return "G3";
                if (CurrentAlternative.Confidence < ExtractionResult.ValidationMinConfidenceLower) return "G4";
                return "G9";
            }
        }
    }
}
