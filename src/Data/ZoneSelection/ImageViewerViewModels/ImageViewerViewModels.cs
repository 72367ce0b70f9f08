/*
 * View models for placing page comments on an image. PageCommentZone wraps one
 * ValidationPageComment, whose Left and Top are stored as fractions of the image size, and
 * converts them to and from pixel positions using the image width and height it is given.
 * PageCommentCollection groups the zones with a high-contrast flag.
 */
using System;
using System.Collections.Generic;
using CECommon;
using CECommon.Structures;
using CyteNix.Data.ZoneSelection;

namespace CyteNix.Data.ZoneSelection.ImageViewerViewModels
{
    public class PageCommentZone
    {
        private bool isSelected = false;
        public PageCommentZone()
        {
        }

        public PageCommentZone(double imgWidth, double imgHeight, ValidationPageComment comment, ValidationPage activePage, ImageViewerViewModelZ parent)
        {
            this.ImgWidth = imgWidth;
            this.ImgHeight = imgHeight;
            this.Comment = comment;
            this.ActivePage = activePage;
        }

        private ValidationPage ActivePage {  get; set; }
        private ValidationPageComment Comment { get; set; }

        internal ValidationPage GetActiveValidationPage()
        {
            return ActivePage;
        }

        internal ValidationPageComment GetActiveComment()
        {
            return Comment;
        }

        public Guid Id { get { return Comment.Id; } }
        private double ImgWidth { get; set; }
        private double ImgHeight { get; set; }

        /// <summary>
        /// Write-only and written straight through to the comment; GetText reads it back.
        /// </summary>
        public string Text { set { Comment.Text = value; } }

        public virtual double X
        {
            get
            {
                return ImgWidth * Comment.Left;
            }

            set
            {
                // Negative positions clamp to the left edge. Otherwise the pixel value is stored
                // as a fraction: with ImgWidth 800, setting 400 gives Left 0.5, which reads back
                // as 400.
                if (value < 0)
                {
                    Comment.Left = 0;
                    return;
                }
                Comment.Left = value / ImgWidth;
            }
        }

        public virtual double Y
        {
            get
            {
                return ImgHeight * Comment.Top;
            }
            set
            {
                if (value < 0)
                {
                    Comment.Top = 0;
                    return;
                }
                // Same conversion as X, using ImgHeight and Top.
                Comment.Top = value / ImgHeight;
            }
        }

        public string Color
        {
            get
            {
                string color = "o";
                // Returns "b" when the zone is selected or active, and "o" otherwise.
                if (isSelected || IsActive)
                {
                    color = "b";
                }

                return color;
            }
        }

        public bool GetIsSelected()
        {
            return isSelected;
        }

        public string GetText()
        {
            return Comment.Text;
        }

        /// <summary>
        /// Write-only; GetIsSelected reads the value back, and Color uses it.
        /// </summary>
        public bool IsSelected
        {
            set
            {
                isSelected = value;
            }
        }

        public bool IsActive { get; set; }
    }

    public class PageCommentCollection
    {
        public IEnumerable<PageCommentZone> Zones { get; set; }
        public bool IsHighContrast { get; set; }

        public PageCommentCollection()
        {
        }
    }


}
