/*
 * Represents one highlighted rectangle on a page image, built from an extraction alternative's OCR
 * line. The line holds positions as fractions of the image. The zone multiplies them by the width
 * and height it was created with to give pixels. The setters divide back, clamp the result so the
 * box stays inside the image, and write it to the line's first word. Header text comes from the
 * header type, and color comes from selection and validation state. ZonesCollection groups a zone
 * list with viewer display flags.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text.Json.Serialization;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CyteNix.Data.Validation.ImageViewerViewModels
{
    /// <summary>
    /// Defines a region of an image that is of interest.
    /// </summary>
    public class SelectionZone
    {
        /// <summary>
        /// Written through IsSelected and read through GetIsSelected; it decides the green color.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Initializes an instance of a SelectionZone object.
        /// </summary>
        public SelectionZone() 
        {
            Id = System.Guid.NewGuid();
        }

        /// <summary>
        /// Initializes an instance of a SelectionZone object.
        /// </summary>
        public SelectionZone(double imgWidth, double imgHeight, IAlternative item, IExtractionResult res, ZoneHeaderTypes headerType) 
        {
            this.ImgWidth = imgWidth;
            this.ImgHeight = imgHeight;
            this.CurrentAlternative = item;
            this.ExtractionResult = res;
            this.ZoneHeaderType = headerType;
            Id = System.Guid.NewGuid();
        }

        /// <summary>
        /// The unique ID of the zone.
        /// </summary>
        public Guid Id { get; set; }

        private IAlternative? CurrentAlternative { get; set; }

        private IExtractionResult? ExtractionResult { get; set; }

        private ZoneHeaderTypes ZoneHeaderType { get; set; }

        /// <summary>
        /// Captured at construction, so a zone does not follow later changes in image size, and the
        /// viewer rebuilds zones after loading a page.
        /// </summary>
        private double ImgWidth { get; set; }

        private double ImgHeight { get; set; }

        /// <summary>
        /// The value that should show in the selection zone.
        /// </summary>
        public string? Header
        {
            get
            {
                // An unrecognised header type throws instead of returning empty text.
                switch (ZoneHeaderType)
                {
                    case ZoneHeaderTypes.DescriptionValue:
                        return CurrentAlternative.DescriptionValue ?? "";

                    case ZoneHeaderTypes.FieldName:
                        return ExtractionResult.ExtractionField.Name;

                    case ZoneHeaderTypes.NoHeader:
                        return "";

                    default:
                        throw new Exception("Unhandled ZoneHeaderType: " + ZoneHeaderType.ToString());
                }
            }
        }

        /// <summary>
        /// Left position in pixels.
        /// </summary>
        public virtual double X
        {
            get
            {
                // A missing line gives a zero-size box at the origin.
                if (this.CurrentAlternative.Line == null)
                {
                    return 0;
                }
                // Example: with ImgWidth 1000 and Line.Left 0.25, X is 250.
                return ImgWidth * this.CurrentAlternative.Line.Left;
            }

            set
            {
                // Negative positions snap to the left edge.
                if (value < 0)
                {
                    this.CurrentAlternative.Line.Words.First().Left = 0;
                    return;
                }

                // Example: with ImgWidth 1000, Line.Width 0.2 and a value of 900, 0.9 + 0.2 > 1,
                // so Left becomes 0.8 and the right edge sits on the image edge.
                if (value / ImgWidth + this.CurrentAlternative.Line.Width > 1)
                {
                    this.CurrentAlternative.Line.Words.First().Left = 1 - this.CurrentAlternative.Line.Width;
                    return;
                }

                this.CurrentAlternative.Line.Words.First().Left = value / ImgWidth;
            }
        }

        /// <summary>
        /// Top position in pixels.
        /// </summary>
        public virtual double Y
        {
            get
            {
                if (this.CurrentAlternative.Line == null)
                {
                    return 0;
                }
                return ImgHeight * this.CurrentAlternative.Line.Top;
            }

            set
            {
                // The same clamping as X, applied vertically with ImgHeight and Line.Height.
                if (value < 0)
                {
                    this.CurrentAlternative.Line.Words.First().Top = 0;
                    return;
                }

                if (value / ImgHeight + this.CurrentAlternative.Line.Height > 1)
                {
                    this.CurrentAlternative.Line.Words.First().Top = 1 - this.CurrentAlternative.Line.Height;
                    return;
                }

                this.CurrentAlternative.Line.Words.First().Top = value / ImgHeight;
            }
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public double Width
        {
            get
            {
                if (this.CurrentAlternative.Line == null)
                {
                    return 0;
                }
                return ImgWidth * this.CurrentAlternative.Line.Width;
            }

            set
            {
                // Width is capped at the space right of Left. With ImgWidth 1000, Left 0.8 and a
                // value of 300, min(0.3, 0.2) stores 0.2.
                this.CurrentAlternative.Line.Words.First().Width = Math.Min(value / ImgWidth, 1 - this.CurrentAlternative.Line.Left);
            }
        }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public double Height
        {
            get
            {
                if (this.CurrentAlternative.Line == null)
                {
                    return 0;
                }
                return ImgHeight * this.CurrentAlternative.Line.Height;
            }
            set
            {
                // Height is capped in the same way by the space below Top.
                this.CurrentAlternative.Line.Words[0].Height = Math.Min(value / ImgHeight, 1-this.CurrentAlternative.Line.Top);
            }
        }

        public bool GetIsSelected()
        {
            return this.isSelected;
        }
        public bool IsSelected { set => this.isSelected = value; }
        public bool IsActive { get; set; } = false;

        public string Color
        {
            get
            {
                // Selection overrides validation state.
                if (isSelected)
                {
                    return "green";
                }
                // Otherwise short codes are returned: r when validation failed or the zone is
                // flagged invalid, and g in every other case.
                if (!this.CurrentAlternative.IsValidationValid || this.CurrentAlternative.IsValidationZoneInvalid)
                {
                    return "r"; // AB#1999sets the zone to red and it remains red
                }
                else
                    return "g";
            }
        }
    }

    /// <summary>
    /// Serializable container pairing a zone list with viewer display flags; Zones stays null until
    /// assigned.
    /// </summary>
    [System.Serializable]
    public class ZonesCollection
    {
        [JsonConstructor]
        public ZonesCollection() { }

        public List<SelectionZone> Zones { get; set; }

        public ZoneHeaderTypes ZoneHeaderType { get; set; }

        public bool IsZoneMoveLocked { get; set; }

        public bool IsModeSelection { get; set; }

        public bool IsHighContrast { get; set; }
    }
}
