/*
 * Shows one alternative of an extraction result as a rectangle on the page image. The
 * alternative's Line holds its box as fractions of the page from 0 to 1; the getters scale these
 * to pixels by the image size given at construction. The setters divide back and clamp so the box
 * stays on the page, and they write to the line's first word. Color and Header give what the view
 * draws for the zone.
 */
using System;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CyteNix.Data.DocReview.ImageViewerViewModels;

public class SelectionZoneD
{
    public SelectionZoneD()
    {
        Id = Guid.NewGuid();
    }

    public SelectionZoneD(double imgWidth, double imgHeight, IAlternative item, IExtractionResult res)
    {
        ImgWidth = imgWidth;
        ImgHeight = imgHeight;
        CurrentAlternative = item;
        ExtractionResult = res;
        ZoneHeaderType = ZoneHeaderTypes.FieldName;

        Id = Guid.NewGuid();
    }

    public Guid Id { get; set; }

    IAlternative CurrentAlternative { get; set; }
   
    IExtractionResult ExtractionResult { get; set; }

    ZoneHeaderTypes ZoneHeaderType { get; set; }
    
    double ImgWidth { get; set; }

    double ImgHeight { get; set; }

    public string Header
    {
        get
        {
            // ZoneHeaderType is private and set only by the four-argument constructor, so zones
            // built that way always show the field name; an unknown type throws.
            return ZoneHeaderType switch
            {
                ZoneHeaderTypes.DescriptionValue => CurrentAlternative.DescriptionValue ?? "",
                ZoneHeaderTypes.FieldName => ExtractionResult.ExtractionField.Name,
                ZoneHeaderTypes.NoHeader => "",
                _ => throw new Exception("Unhandled ZoneHeaderType: " + ZoneHeaderType),
            };
        }
    }

    public virtual double X
    {
        get
        {
            if (CurrentAlternative.Line == null)
            {
                return 0;
            }

            // Example: ImgWidth 1000 and Line.Left 0.25 give X = 250; a zone without a Line sits
            // at 0.
            return ImgWidth * CurrentAlternative.Line.Left;
        }
        set
        {
            // Example: ImgWidth 1000, Line.Width 0.2 and value 900 give 0.9 + 0.2 > 1, so Left
            // becomes 0.8 and the box ends at the right edge; negative values pin it to 0.
            if (value < 0)
            {
                CurrentAlternative.Line.Words[0].Left = 0;
            }
            else if (((value / ImgWidth) + CurrentAlternative.Line.Width) > 1)
            {
                CurrentAlternative.Line.Words[0].Left = 1 - CurrentAlternative.Line.Width;
            }
            else
            {
                CurrentAlternative.Line.Words[0].Left = value / ImgWidth;
            }
        }
    }

    public virtual double Y
    {
        get
        {
            if (CurrentAlternative.Line == null)
            {
                return 0;
            }

            return ImgHeight * CurrentAlternative.Line.Top;
        }
        set
        {
            if (value < 0)
            {
                CurrentAlternative.Line.Words[0].Top = 0;
            }
            else if (((value / ImgHeight) + CurrentAlternative.Line.Height) > 1)
            {
                CurrentAlternative.Line.Words[0].Top = 1 - CurrentAlternative.Line.Height;
            }
            else
            {
                CurrentAlternative.Line.Words[0].Top = value / ImgHeight;
            }
        }
    }

    public double Width
    {
        get
        {
            if (CurrentAlternative.Line == null)
            {
                return 0;
            }

            return ImgWidth * CurrentAlternative.Line.Width;
        }
        set
        {
            // Cut so the box stays inside the right edge: with Left 0.8 and ImgWidth 1000, setting
            // 300 pixels stores min(0.3, 0.2) = 0.2.
            CurrentAlternative.Line.Words[0].Width = Math.Min((value / ImgWidth), 1 - CurrentAlternative.Line.Left);
        }
    }

    public double Height
    {
        get
        {
            if (CurrentAlternative.Line == null)
            {
                return 0;
            }

            return ImgHeight * CurrentAlternative.Line.Height;
        }
        set
        {
            CurrentAlternative.Line.Words[0].Height = Math.Min((value / ImgHeight), 1 - CurrentAlternative.Line.Top);
        }
    }

    bool isSelected;

    public bool GetIsSelected()
    {
        return isSelected;
    }

    /// <summary>
    /// Write-only; the state is read through GetIsSelected, and Color reads it as well.
    /// </summary>
    public bool IsSelected
    {
        set
        {
            isSelected = value;
        }
    }
    public bool IsActive {  get; set; }

    public string Color
    {
        get
        {
            // Selection overrides validation state, so the active field's zones are coloured the
            // same whatever their validation.
            if (isSelected)
            {
                return "green";
            }

            if (!CurrentAlternative.IsValidationValid || CurrentAlternative.IsValidationZoneInvalid)
            {
                return "r";
            }

            return "g";
        }
    }
}
