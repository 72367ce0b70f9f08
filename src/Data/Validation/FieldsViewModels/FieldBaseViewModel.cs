/*
 * Wraps one ValidationField and its ExtractionResult as the view state of a single field on the
 * validation screen. The parent BaseFieldsViewModel and its BaseParent supply translations,
 * claims, messages, redraws and navigation. Styling properties and the training indicator are
 * computed on each read from IsSelection and the result's TrainingState, so changing either
 * restyles the field. Edits arrive through the Value setter or UpdateFieldValue and mark the field
 * modified. ValidateField then confirms the value, runs the formatter and up to two rules, and
 * advances to the next field when they pass. Training commands toggle TrainingState and report
 * each change through the parent.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActExtraction.Settings.ExtractionTypes;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    /// <summary>
    /// Almost all state lives in Field.ExtractionResult rather than in fields here, so most getters
    /// read through Field each time and reflect changes made elsewhere to the same result.
    /// </summary>
    public abstract class FieldBaseViewModel : IDisposable
    {
        private bool isSelection;
        private string displayName;
        private bool isDisposed;

        protected internal bool DisableFieldChangedEvent { get; set; }

        /// <summary>
        /// Stores both references as given; nothing is read from them until a property is used, so
        /// a null field or parent only fails later.
        /// </summary>
        public FieldBaseViewModel(ValidationField field, BaseFieldsViewModel parent)
        {
            Field = field;
            Parent = parent;
        }

        public ValidationField Field { get; set; }

        public BaseFieldsViewModel Parent { get; set; }

        public int TabIndex { get; set; }        

        /// <summary>
        /// Setting this also overwrites Class, so a value assigned to Class directly is replaced on
        /// the next selection change; BorderBrush and BorderThickness read this flag on every call.
        /// </summary>
        public bool IsSelection
        {
            get
            {
                return isSelection;
            }
            set
            {
                isSelection = value;
                if (isSelection)
                    Class = "field-combobox-selected";
                else
                    Class = "";
            }
        }
        public virtual string Class { get; set; }

        public string Name
        {
            get
            {
                return Field?.Name;
            }
        }

        /// <summary>
        /// A null or empty override falls back to Field.Name, so assigning an empty string restores
        /// the default name.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(displayName))
                {
                    return displayName;
                }

                return Field.Name;
            }
            set
            {
                displayName = value;
            }
        }

        public virtual string BorderBrush
        {
            get
            {
                if (IsSelection)
                    return "rgba(90, 141, 237, 1)";
                else
                    return null;
            }
        }

        /// <summary>
        /// The order of checks matters: an explicit TrainingState wins, then a first alternative
        /// that has an OCR Line gives "black", and anything else gets the last color.
        /// TrainingIndicatorToolTip follows the same order, so the two must be changed together.
        /// </summary>
        public string TrainingIndicatorColor
        {
            get
            {
                if (Field.ExtractionResult.TrainingState == TrainingStates.Trained)
                {
                    return "#39DA8A";
                }
                if (Field.ExtractionResult.TrainingState == TrainingStates.RemoveFromTraining)
                {
                    return "#FF5B5C";
                }
                if (Field.ExtractionResult.TrainingState == TrainingStates.PreventExtraction)
                {
                    return "#FDAC41";
                }
                if (Field.ExtractionResult.TrainingState == TrainingStates.MarkedForTraining)
                {
                    return "#5A8DEE";
                }
                // FirstOrDefault guards an empty Alternatives list; with no alternatives this
                // falls through to the final color.
                if (Field.ExtractionResult.Alternatives.FirstOrDefault()?.Line != null)
                {
                    return "black";
                }

                return "#B3C0CE4D";
            }
        }
        /// <summary>
        /// Each branch returns translated text, looked up by key through Parent.BaseParent, for the
        /// same case that TrainingIndicatorColor uses.
        /// </summary>
        public string TrainingIndicatorToolTip
        {
            get
            {
                if (Field.ExtractionResult.TrainingState == TrainingStates.Trained)
                {
                    return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldWasTrained_ToolTip");
                }
                if (Field.ExtractionResult.TrainingState == TrainingStates.RemoveFromTraining)
                {
                    return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldWillBeRemoved_ToolTip");
                }
                if (Field.ExtractionResult.TrainingState == TrainingStates.PreventExtraction)
                {
                    return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldWillNeverBeExtracted_ToolTip");
                }
                if (Field.ExtractionResult.TrainingState == TrainingStates.MarkedForTraining)
                {
                    return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldWillBeTrained_ToolTip");
                }
                if (Field.ExtractionResult.Alternatives.FirstOrDefault()?.Line != null)
                {
                    return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldCanBeTrained_ToolTip");
                }

                return Parent.BaseParent.GetTranslation("TrainingIndicator_FieldHasNoLinkedZone_ToolTip");
            }
        }

        /// <summary>
        /// True only when the user holds the TrainingChanges claim, the effective locator is
        /// ITrainable with TrainingActivated, the field is not read-only, and it is not an
        /// InvoiceLocator field whose locator field is named TAXTOTAL (compared
        /// case-insensitively).
        /// </summary>
        public bool IsTrainable
        {
            get
            {
                if (!Parent.BaseParent.HasGeneralClaim(ClaimTypesGeneral.TrainingChanges))
                    return false;
                var locator = Field.ExtractionResult.ExtractionField.Locator;                
                var t = locator as ITrainable;
                // For a ComboLocator, t is replaced by the locator of the first combo item that is
                // ITrainable, or by null when there is none, which makes the field untrainable.
                if (locator is ComboLocator cl)
                {
                    t = cl.ComboItems.FirstOrDefault(p => p.Locator is ITrainable)?.Locator as ITrainable;
                }
                if (t != null && t.TrainingActivated && !Field.IsReadOnly)
                {
                    if (t is InvoiceLocator && Field.ExtractionResult.ExtractionField.LocatorField.Name.Equals("TAXTOTAL", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public int BorderThickness
        {
            get
            {
                if (!IsSelection)
                    return 2;
                else
                    return 3;
            }
        }

        /// <summary>
        /// Wider than Field.IsReadOnly: a result that is marked as ignored for validation also
        /// makes the field read-only in the view.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get
            {
                return Field.IsReadOnly || Field.ExtractionResult.IsValidationFieldIgnored;
            }
        }

        /// <summary>
        /// The getter joins every alternative's Value with "|", so alternatives "A" and "B" give
        /// "A|B". The setter compares against and writes ExtractionResult.Value itself.
        /// </summary>
        public virtual string Value
        {
            get
            {
                return string.Join("|", Field.ExtractionResult.Alternatives.Select(p => p.Value));
            }
            set
            {
                // Null and unchanged values are ignored, so rebinding the same text neither marks
                // the field modified nor resets its training state.
                if (value != null && !value.Equals(Field.ExtractionResult.Value))
                {
                    var oldValue = Field.ExtractionResult.Value;
                    Field.ExtractionResult.Value = value;
                    // First throws on an empty Alternatives list, so the setter expects at least
                    // one alternative.
                    Field.ExtractionResult.Alternatives.First().DisplayValue = value;
                    // A blank value drops the first alternative's OCR Line. The indicator then
                    // shows its fallback, and UpdateTrainingIndicator refuses to mark the field
                    // for training.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        Field.ExtractionResult.Alternatives.First().Line = null;
                    }
                    IsModified = true;
                    // Any manual edit resets the state, including RemoveFromTraining and
                    // PreventExtraction, so those must be chosen again after editing.
                    Field.ExtractionResult.TrainingState = TrainingStates.NotMarkedForTraining;
                }
            }
        }

        /// <summary>
        /// The error text shows only for fields that are invalid, modified or forced; a valid,
        /// untouched field shows an empty string even if the result carries a description.
        /// </summary>
        public virtual string ErrDescription
        {
            get
            {
                if (!IsValid || IsModified || IsForced)
                    return Field.ExtractionResult.ErrDescription;
                else
                    return "";
            }
        }

        /// <summary>
        /// Ignored and read-only fields count as valid whatever the rule outcome, which lets
        /// ValidateField return early for them when they are unmodified.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                return Field.ExtractionResult.IsValidationValid || Field.ExtractionResult.IsValidationFieldIgnored || Field.IsReadOnly;
            }
        }

        /// <summary>
        /// Read-only fields never report or store a modification: the getter masks the flag, and
        /// the setter writes false for them.
        /// </summary>
        public virtual bool IsModified
        {
            get
            {
                return Field.ExtractionResult.IsValidationModified && !Field.IsReadOnly;
            }
            set
            {
                Field.ExtractionResult.IsValidationModified = (!Field.IsReadOnly) && value;
            }
        }

        /// <summary>
        /// Read-only fields always count as confirmed.
        /// </summary>
        public virtual bool IsConfirmed
        {
            get
            {
                return Field.ExtractionResult.IsValidationConfirmed || Field.IsReadOnly;
            }
        }

        /// <summary>
        /// Passes straight through to the result; ValidateField skips the formatter and all rules
        /// for a forced field.
        /// </summary>
        public virtual bool IsForced
        {
            get
            {
                return Field.ExtractionResult.IsValidationForced;
            }
            set
            {
                Field.ExtractionResult.IsValidationForced = value;
            }
        }

        /// <summary>
        /// Works as a toggle. A field already marked for training is unmarked. Otherwise it is
        /// marked only when its first alternative carries an OCR Line, and left unmarked with a
        /// different message when it does not. Each path sends one message naming the field by
        /// Name.
        /// </summary>
        internal void UpdateTrainingIndicator()
        {
            if (Field.ExtractionResult.TrainingState == TrainingStates.MarkedForTraining)
            {
                Field.ExtractionResult.TrainingState = TrainingStates.NotMarkedForTraining;
                Parent.BaseParent.SendMessage("Message_FieldNotEnabledForTraining", new[] { Name });
            }
            else
            {
                // Any() is checked first so that First() cannot throw on an empty list.
                if (Field.ExtractionResult.Alternatives.Any() && Field.ExtractionResult.Alternatives.First().Line != null)
                {
                    Field.ExtractionResult.TrainingState = TrainingStates.MarkedForTraining;
                    Parent.BaseParent.SendMessage("Message_FieldNowEnabledForTraining", new[] { Name });
                }
                else
                {
                    Field.ExtractionResult.TrainingState = TrainingStates.NotMarkedForTraining;
                    Parent.BaseParent.SendMessage("Message_FieldNotLinkedNoTraining", new[] { Name });
                }
            }
        }

        /// <summary>
        /// Toggles between RemoveFromTraining and NotMarkedForTraining; any other state, including
        /// Trained or MarkedForTraining, becomes RemoveFromTraining.
        /// </summary>
        internal void UntrainField()
        {
            if (Field.ExtractionResult.TrainingState == TrainingStates.RemoveFromTraining)
            {
                Field.ExtractionResult.TrainingState = TrainingStates.NotMarkedForTraining;
                Parent.BaseParent.SendMessage("Message_FieldNotRemovedFromTraining", new[] { Name });
            }
            else
            {
                Field.ExtractionResult.TrainingState = TrainingStates.RemoveFromTraining;
                Parent.BaseParent.SendMessage("Message_FieldRemovedForTraining", new[] { Name });
            }
        }

        /// <summary>
        /// Same toggle pattern for PreventExtraction: a second call restores NotMarkedForTraining,
        /// whatever state the field had before the first call.
        /// </summary>
        internal void PreventExtraction()
        {
            if (Field.ExtractionResult.TrainingState == TrainingStates.PreventExtraction)
            {
                Field.ExtractionResult.TrainingState = TrainingStates.NotMarkedForTraining;
                Parent.BaseParent.SendMessage("Message_FieldNotRemovedForExtraction", new[] { Name });
            }
            else
            {
                Field.ExtractionResult.TrainingState = TrainingStates.PreventExtraction;
                Parent.BaseParent.SendMessage("Message_FieldNeverUsedForExtraction", new[] { Name });
            }
        }

        /// <summary>
        /// Replaces the field's result with a single alternative built from a region the user
        /// picked. One OcrWord holding the given text and box becomes one OcrLine, so the new
        /// alternative has a Line and qualifies for training. Nothing happens when Field is null.
        /// </summary>
        public virtual void UpdateFieldValue(string value, double x1, double y1, double width, double height, int pageIndex, int mediaIndex)
        {
            if (Field != null)
            {
                IsModified = true;
                var word = new OcrWord()
                {
                    PageIndex = pageIndex,
                    Height = height,
                    Left = x1,
                    Top = y1,
                    Text = value,
                    Width = width,
                };
                var line = new OcrLine();
                line.Words.Add(word);

                var alt = new Alternative()
                {
                    MediaIndex = mediaIndex,
                    Line = line,
                    Value = value,
                    IsValidationModified = true,
                };
                // This runs before Clear, while the result still holds its previous alternatives.
                alt.InheritPropertiesFromResult(Field.ExtractionResult);

                // All previous alternatives are discarded; afterwards the result holds exactly
                // one.
                Field.ExtractionResult.Alternatives.Clear();
                Field.ExtractionResult.Alternatives.Add(alt);

                var locator = Field.ExtractionResult.ExtractionField.Locator;
                var t = locator as ITrainable;
                if (locator is ComboLocator cl)
                {
                    t = cl.ComboItems.FirstOrDefault(p => p.Locator is ITrainable)?.Locator as ITrainable;
                }

                // Unlike IsTrainable, only the presence of a trainable locator and the
                // TrainingChanges claim decide the state here; TrainingActivated and read-only are
                // not consulted.
                if (t != null)
                {
                    if (!Parent.BaseParent.HasGeneralClaim(ClaimTypesGeneral.TrainingChanges))
                    {
                        Field.ExtractionResult.TrainingState = TrainingStates.NotMarkedForTraining;
                    }
                    else
                    {
                        Field.ExtractionResult.TrainingState = TrainingStates.MarkedForTraining;
                    }
                }

                // Redraws the fields region so that the new value and indicator appear at once.
                Parent.BaseParent.StateHasChanged(ViewRegions.Fields);
            }
        }

        /// <summary>
        /// Same toggle as UntrainField, but the message names the field by DisplayName instead of
        /// Name, and subclasses can call it.
        /// </summary>
        protected void Untrain()
        {
            if (Field.ExtractionResult.TrainingState == TrainingStates.RemoveFromTraining)
            {
                Field.ExtractionResult.TrainingState = TrainingStates.NotMarkedForTraining;
                Parent.BaseParent.SendMessage("Message_FieldNotRemovedFromTraining", new[] { DisplayName });
            }
            else
            {
                Field.ExtractionResult.TrainingState = TrainingStates.RemoveFromTraining;
                Parent.BaseParent.SendMessage("Message_FieldRemovedForTraining", new[] { DisplayName });
            }
        }



        private void UpdateLinkedFieldsForced(bool isForced)
        {
            var p = Parent;
            if (Field.ValidationRule is IValidationRuleMulti)
            {
                p.Fields
                    .Where(p => p.Field?.ValidationRule == Field.ValidationRule || p.Field?.ValidationRule2 == Field.ValidationRule)
                    .ToList()
                    .ForEach((p) => p.IsForced = true);
            }
            if (Field.ValidationRule2 is IValidationRuleMulti)
            {
                p.Fields
                    .Where(p => p.Field?.ValidationRule == Field.ValidationRule2 || p.Field?.ValidationRule2 == Field.ValidationRule2)
                    .ToList()
                    .ForEach((p) => p.IsForced = true);
            }
        }

        /// <summary>
        /// Returns true on every path, including failures, so callers learn the outcome from
        /// IsValid and ErrDescription. An unmodified, valid field returns at once. Otherwise the
        /// field is confirmed and its joined Value is written back; forced or ignored fields then
        /// skip all checks. The formatter runs before any rule, and ValidationRule2 runs only after
        /// ValidationRule passed or the field is always valid. MoveToNextField is awaited only when
        /// moveToNextField is true and every rule that ran passed or IsAlwaysValid holds.
        /// </summary>
        internal virtual async Task<bool> ValidateField(IDocumentProcess docProcess, bool moveToNextField = true)
        {
            // One progress object is shared by the formatter and the rules. Each call gets a
            // default CancellationToken, which can never be cancelled.
            var process = new Progress<ProgressMessage>();
            var p = Parent;
            if (!IsModified && IsValid)
            {
                return true;
            }

            try
            {
                Console.WriteLine($"validation field:{Name}");
                // Cleared before the rules run. A repeat call still reruns them while IsValid is
                // false, but returns at once when it is true.
                IsModified = false;

                Field.ExtractionResult.IsValidationConfirmed = true;
                // Writes the "|"-joined alternatives back to the result, so a single alternative
                // "42" stores "42".
                Field.ExtractionResult.Value = Value;

                if (IsForced || Field.ExtractionResult.IsValidationFieldIgnored)
                {
                    if (moveToNextField)
                    {
                        await p.MoveToNextField();
                    }
                    return true;
                }

                if (Field.Formatter != null)
                    Field.Formatter.Execute(null, Field.ExtractionResult, 0, process, new System.Threading.CancellationToken(), SrcApplications.OcrPortal);

                if (Field.ValidationRule != null)
                {
                    IValidationRuleResult valResult = null;
                    if (Field.ValidationRule is IValidationRuleMulti multiRule)
                    {
                        // A multi rule checks all results of the document, not only this field, so
                        // RefreshAllFields follows to redraw every field it may have changed.
                        valResult = multiRule.ExecuteMulti(p.Document, p.Document.ExtractionResults.Results, docProcess, 0, process, new System.Threading.CancellationToken(), p.Settings);
                        p.RefreshAllFields();
                        if (!valResult.IsValidAll && !Field.IsAlwaysValid)
                        {
                            // Lookup retry. The first failure stores this field's first
                            // alternative in the parent. A later failure, while that same
                            // alternative is still first, runs ExecuteLookupValidationRule and
                            // clears the stored value. A failure on another field or alternative
                            // simply replaces the stored one.
                            if (Field.ValidationRule is ValidationRuleLookup && p.LastValidatedAlternative == Field.ExtractionResult.Alternatives.FirstOrDefault())
                            {

                                p.ExecuteLookupValidationRule(Field.ValidationRule as ValidationRuleLookup, 0);
                                p.LastValidatedAlternative = null;
                            }
                            else
                            {
                                p.LastValidatedAlternative = Field.ExtractionResult.Alternatives.FirstOrDefault();
                            }
                        }
                        else
                        {
                            // Rule 2 runs only after rule 1 passed or the field is always valid; a
                            // failing rule 1 leaves the cursor on this field.
                            if (Field.ValidationRule2 != null)
                            {
                                if (Field.ValidationRule2 is IValidationRuleMulti)
                                {
                                    valResult = (Field.ValidationRule2 as IValidationRuleMulti).ExecuteMulti(p.Document, p.Document.ExtractionResults.Results, docProcess, 0, process, new System.Threading.CancellationToken(), p.Settings);
                                    p.RefreshAllFields();
                                    if (!valResult.IsValidAll && !Field.IsAlwaysValid)
                                    {
                                        if (Field.ValidationRule2 is ValidationRuleLookup && p.LastValidatedAlternative == Field.ExtractionResult.Alternatives.FirstOrDefault())
                                        {

                                            p.ExecuteLookupValidationRule(Field.ValidationRule2 as ValidationRuleLookup, 0);
                                            p.LastValidatedAlternative = null;

                                        }
                                        else
                                        {
                                            p.LastValidatedAlternative = Field.ExtractionResult.Alternatives.FirstOrDefault();
                                        }
                                    }
                                    else
                                    {
                                        if (moveToNextField)
                                        {
                                            await p.MoveToNextField();
                                        }
                                    }
                                }
                                else
                                {
                                    // A single-field rule checks only this result; the cursor
                                    // moves only when it passes or the field is always valid.
                                    valResult = Field.ValidationRule2.Execute(p.Document, Field.ExtractionResult, 0, process, new System.Threading.CancellationToken(), SrcApplications.OcrPortal, docProcess, null);
                                    p.RefreshAllFields();
                                    if (valResult.IsValidAll || Field.IsAlwaysValid)
                                    {
                                        if (moveToNextField)
                                        {
                                            await p.MoveToNextField();
                                        }
                                    }
                                }

                            }
                            else
                            {
                                if (moveToNextField)
                                {
                                    await p.MoveToNextField();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Rule 1 as a single-field rule; when it fails, neither rule 2 nor
                        // navigation runs.
                        valResult = Field.ValidationRule.Execute(p.Document, Field.ExtractionResult, 0, process, new System.Threading.CancellationToken(), SrcApplications.OcrPortal, docProcess, null);
                        p.RefreshAllFields();
                        if (valResult.IsValidAll || Field.IsAlwaysValid)
                        {
                            if (Field.ValidationRule2 != null)
                            {
                                if (Field.ValidationRule2 is IValidationRuleMulti)
                                {
                                    valResult = (Field.ValidationRule2 as IValidationRuleMulti).ExecuteMulti(p.Document, p.Document.ExtractionResults.Results, docProcess, 0, process, new System.Threading.CancellationToken(), p.Settings);
                                    p.RefreshAllFields();
                                    if (!valResult.IsValidAll && !Field.IsAlwaysValid)
                                    {
                                        if (Field.ValidationRule2 is ValidationRuleLookup && p.LastValidatedAlternative == Field.ExtractionResult.Alternatives.FirstOrDefault())
                                        {
                                            p.ExecuteLookupValidationRule(Field.ValidationRule2 as ValidationRuleLookup, 0);
                                            p.LastValidatedAlternative = null;

                                        }
                                        else
                                        {
                                            p.LastValidatedAlternative = Field.ExtractionResult.Alternatives.FirstOrDefault();
                                        }
                                    }
                                    else
                                    {
                                        if (moveToNextField)
                                        {
                                            await p.MoveToNextField();
                                        }
                                    }
                                }
                                else
                                {
                                    valResult = Field.ValidationRule2.Execute(p.Document, Field.ExtractionResult, 0, process, new System.Threading.CancellationToken(), SrcApplications.OcrPortal, docProcess, null);
                                    p.RefreshAllFields();
                                    if (valResult.IsValidAll || Field.IsAlwaysValid)
                                    {
                                        if (moveToNextField)
                                        {
                                            await p.MoveToNextField();
                                        }
                                    }
                                }

                            }
                            else
                            {
                                if (moveToNextField)
                                {
                                    await p.MoveToNextField();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a rule, the first alternative's rule result is reset to null, and
                    // navigation depends on the result's own IsValidationValid.
                    Field.ExtractionResult.Alternatives.First().IsValidationRuleValid = null;
                    if (Field.ExtractionResult.IsValidationValid && moveToNextField)
                    {
                        await p.MoveToNextField();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try, including one from MoveToNextField, lands
                // here. The user gets an error naming the field, and every alternative is marked
                // invalid with the exception text as its description.
                p.BaseParent.SendError("Message_Error_FieldValidation", new[] { DisplayName });
                foreach (var item in Field.ExtractionResult.Alternatives)
                {
                    item.IsValidationRuleValid = false;
                    item.ErrDescription = ex.Message;
                }
            }

            // After validation, the refresh-required flag is cleared on all of the document's
            // results, whichever rule set it.
            if (Parent.Document != null)
            {
                if (Parent.Document.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                {
                    Parent.Document.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }
            }

            return true;
        }

        #region IDisposable Support

        /// <summary>
        /// Standard dispose pattern: the work happens in Dispose(bool), and finalization is
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the references to Field and Parent once. Afterwards Name returns null, but members
        /// that dereference Field directly throw NullReferenceException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            if (disposing)
            {
                Parent = null;
                Field = null;
            }

            isDisposed = true;
        }

        #endregion
    }
}
