/*
 * Base view model for a validation field that reads and writes through the field's extraction
 * result. Reading Value joins the values of all alternatives with "|". Writing it replaces the
 * result value, sets the first alternative's display value and marks the field modified.
 * ValidateField runs one call at a time behind a single-slot semaphore. It confirms the result and
 * asks the parent fields view model to move on when the field is ignored or valid, then clears the
 * document's refresh-required flags. Disposing drops the parent and field references.
 */
using System;
using System.Linq;
using System.Threading;
using CECommon.Interfaces;
using CEActZoneSelection.Settings;
using Serilog;

namespace CyteNix.Data.ZoneSelection.StructureViewModels
{
    public abstract class FieldBaseViewModelZ : IDisposable
    {
        private bool isDisposed;
        /// <summary>
        /// A single permit, so overlapping ValidateField calls run one after another.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim = new(1, 1);
        public FieldBaseViewModelZ(ZoneSelectionField field, FieldsViewModelZ parent)
        {
            Field = field;
            Parent = parent;
        }
        public FieldsViewModelZ Parent { get; set; }
        public ZoneSelectionField Field { get; set; }

        public virtual string Value
        {
            get
            {
                return string.Join("|", Field.ExtractionResult.Alternatives.Select(p => p.Value));
            }
            set
            {
                Field.ExtractionResult.Value = value;
                Field.ExtractionResult.Alternatives.First().DisplayValue = value;
                // A blank value also drops the first alternative's line. MoveToNextField then no
                // longer considers that alternative, and its zone coordinates read as 0.
                if (string.IsNullOrWhiteSpace(value))
                {
                    Field.ExtractionResult.Alternatives.First().Line = null;
                }
                IsModified = true;
            }
        }
        public virtual bool IsValid => Field.ExtractionResult.IsValidationValid || Field.ExtractionResult.IsValidationFieldIgnored;
        public virtual bool IsModified
        {
            get => Field.ExtractionResult.IsValidationModified;
            set
            {
                Field.ExtractionResult.IsValidationModified = value;
            }
        }
        /// <summary>
        /// Declared async void, so callers cannot await it. Exceptions are caught here, logged and
        /// reported through the batch view model's SendError.
        /// </summary>
        internal virtual async void ValidateField(IDocumentProcess docProcess)
        {
            try
            {
                Log.Debug("Start ValidateField");
                await semaphoreSlim.WaitAsync();
                // Returns at once for fields that are unchanged and already valid. The finally
                // block still releases the semaphore, but the refresh-flag clearing after it is
                // skipped.
                if (IsModified == false && IsValid == true)
                {
                    return;
                }
                IsModified = false;
                Progress<CECommon.Structures.ProgressMessage> progress = new();
                Field.ExtractionResult.IsValidationConfirmed = true;
                // Value re-joins all alternatives with "|", so the result value becomes the
                // combined text.
                Field.ExtractionResult.Value = Value;
                if (Field.ExtractionResult.IsValidationFieldIgnored)
                {
                    await Parent.MoveToNextField();
                    return;
                }
                Field.ExtractionResult.Alternatives.First().IsValidationRuleValid = null;
                // A field that is neither ignored nor valid stays where it is; no navigation
                // happens.
                if (Field.ExtractionResult.IsValidationValid)
                {
                    await Parent.MoveToNextField();
                }

                Log.Debug("End ValidateField");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error validating field {Name}", Field.ExtractionResult.ExtractionField.Name);
                Parent.Parent.SendError("Message_Error_FieldValidation", new string[] { Field.ExtractionResult.ExtractionField.Name });
            }
            finally
            {
                _ = semaphoreSlim.Release();
            }
            // Runs after the semaphore is released, and only when the try block did not return
            // early.
            if (Parent.Document is not null)
            {
                if (Parent.Document.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired is true))
                {
                    Parent.Document.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }
            }
        }

        #region IDisposable
        public void Dispose()
        {
            Log.Debug("Disposing FieldBase");
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Log.Debug("Disposing FieldBase {disposing}", disposing);
            // A second call returns at once. Only the managed path (disposing true) clears Parent
            // and Field.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                Parent = null;
                Field = null;
            }

            isDisposed = true;
        }
        #endregion IDisposable
    }
}
