/*
 * Represents one cell of a validation table. The cell is backed by an Alternative that the
 * column's extraction result also holds, so value, validity and modification state all read and
 * write that shared object. UpdateFieldValue replaces the cell content with a single OCR word
 * taken from a page box. ValidateField runs the field's formatter and up to two validation rules
 * for the cell, refreshes the owning fields view, and moves to the next field when the checks pass
 * and moving was requested.
 */
using CEActValidation.Settings;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using System.Text.Json.Serialization;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    public class FieldTableFieldViewModel : FieldBaseViewModel
    {
        /// <summary>
        /// Passes no parent to the base; the cell reaches its owners only through ParentRow, whose
        /// ParentTable must already be set because its Name is read here.
        /// </summary>
        public FieldTableFieldViewModel(ValidationField field, Alternative alt, FieldTableRowViewModel parent) : base(field, null)
        {
            Alternative = alt;
            ParentRow = parent;
            // The id is the table name followed by a GUID without hyphens, e.g. Items plus 32 hex
            // digits, so every cell gets a distinct id even within one row.
            IdName = parent.ParentTable.Name + Guid.NewGuid().ToString().Replace("-", "");
        }

        [JsonIgnore]
        public FieldTableRowViewModel ParentRow { get; set; }
        public Alternative Alternative { get; set; }
        /// <summary>
        /// Writes go straight into the shared Alternative, so a typed value reaches the column's
        /// extraction result at once; any assignment marks the cell modified, even if the text is
        /// unchanged.
        /// </summary>
        public override string Value { get => Alternative.Value; set { Alternative.Value = value; IsModified = true; } }
        public string IdName { get; set; }
        /// <summary>
        /// Builds a one-word OCR line from the given page box, sets confidence to 100 and notifies
        /// the fields region; when there is no Field, nothing changes.
        /// </summary>
        public override void UpdateFieldValue(string value, double x1, double y1, double width, double height, int pageIndex, int mediaIndex)
        {
            if (Field != null)
            {
                IsModified = true;
                var newWord = new OcrWord { Height = height, Left = x1, Top = y1, Text = value, Width = width, PageIndex = pageIndex };
                var newLine = new OcrLine();

                newLine.Words.Add(newWord);
                Alternative.MediaIndex = mediaIndex;
                Alternative.Line = newLine;
                Alternative.Value = value;
                Alternative.Confidence = 100;
                ParentRow.ParentTable.Parent.BaseParent.StateHasChanged(ViewRegions.Fields);
            }
        }


        internal override async Task<bool> ValidateField(IDocumentProcess docProcess, bool moveToNextField = true)
        {
            // Validation needs the table's parent to be a FieldsViewModel, which supplies the
            // document, settings, refresh, navigation and error reporting used below.
            var parent = ParentRow.ParentTable.Parent as FieldsViewModel;
            try
            {
                // An unchanged cell that is already valid counts as success without running
                // anything and without moving focus.
                if (IsModified == false && IsValid)
                {
                    return true;
                }
                // Cleared up front, so the cell shows as modified afterwards only if something
                // sets the flag again; a cell that is still invalid is validated again next time,
                // because the early return also requires IsValid.
                IsModified = false;
                var pr = new Progress<ProgressMessage>();

                // Zero-based row position (the third row gives 2), handed to each multi-field rule
                // and lookup call below.
                var tableRowIndex = ParentRow.ParentTable.Rows.IndexOf(ParentRow);
                Alternative.IsValidationConfirmed = true;
                var value = Alternative.Value;
                Alternative.Value = Value;
                // Forced cells, and fields whose extraction result is marked ignored, skip the
                // formatter and every rule and count as passed.
                if (IsForced || Field.ExtractionResult.IsValidationFieldIgnored)
                {
                    if (moveToNextField)
                    {
                        await parent.MoveToNextField();
                    }
                    return true;
                }
                if (Field.Formatter != null)
                {
                    // The formatter gets a temporary result whose only alternative is this cell's
                    // own Alternative object, not the whole column.
                    var tempRes = new CEActExtraction.Settings.ExtractionResult { Alternatives = new List<IAlternative> { Alternative } };

                    var validationFormatterResult = Field.Formatter.Execute(null, tempRes, 0, pr, CancellationToken.None, SrcApplications.ValidationPortal);

                }
                if (Field.ValidationRule != null)
                {
                    var tempRes = new CEActExtraction.Settings.ExtractionResult { Alternatives = new List<IAlternative> { Alternative } };

                    IValidationRuleResult validationRuleResult = null;

                    // Multi-field rules receive the document's full result list and the row index,
                    // and every field is refreshed after each such call.
                    if (Field.ValidationRule is IValidationRuleMulti)
                    {
                        validationRuleResult = (Field.ValidationRule as IValidationRuleMulti).ExecuteMulti(parent.Document, parent.Document.ExtractionResults.Results, docProcess, 0, pr, CancellationToken.None, parent.Settings, tableRowIndex);
                        parent.RefreshAllFields();
                        // Lookup fallback on failure: the first failure only records this
                        // alternative. A second failure on the same alternative runs the lookup
                        // rule and clears the record, and a third failure records it again. Rules
                        // that are not lookups only record.
                        if (validationRuleResult.IsValidAll == false && !Field.IsAlwaysValid)
                        {
                            if (Field.ValidationRule is CEActValidation.Settings.ValidationRules.ValidationRuleLookup && parent.LastValidatedAlternative == Alternative)
                            {
                                parent.ExecuteLookupValidationRule(Field.ValidationRule as CEActValidation.Settings.ValidationRules.ValidationRuleLookup, tableRowIndex);
                                parent.LastValidatedAlternative = null;

                            }
                            else
                            {
                                parent.LastValidatedAlternative = Alternative;
                            }
                        }
                        else if (Field.ValidationRule2 != null)
                        {
                            if (Field.ValidationRule2 is IValidationRuleMulti)
                            {
                                validationRuleResult = (Field.ValidationRule2 as IValidationRuleMulti).ExecuteMulti(null, parent.Document.ExtractionResults.Results, docProcess, 0, pr, CancellationToken.None, parent.Settings, tableRowIndex);
                                parent.RefreshAllFields();
                                if (validationRuleResult.IsValidAll == false && !Field.IsAlwaysValid)
                                {
                                    if (Field.ValidationRule2 is CEActValidation.Settings.ValidationRules.ValidationRuleLookup && parent.LastValidatedAlternative == Alternative)
                                    {
                                        parent.ExecuteLookupValidationRule(Field.ValidationRule2 as CEActValidation.Settings.ValidationRules.ValidationRuleLookup, tableRowIndex);
                                        parent.LastValidatedAlternative = null;
                                    }
                                    else 
                                    { 
                                        parent.LastValidatedAlternative = Alternative;
                                    }
                                }
                                else if (moveToNextField)
                                {
                                    await parent.MoveToNextField();
                                }
                            }
                            else
                            {
                                // A single-value second rule checks only the temporary result
                                // around this cell; focus moves on if it passes or the field is
                                // always valid.
                                validationRuleResult = Field.ValidationRule2.Execute(parent.Document, tempRes, 0, pr, CancellationToken.None, SrcApplications.ValidationPortal, docProcess);
                                parent.RefreshAllFields();
                                if ((validationRuleResult.IsValidAll || Field.IsAlwaysValid) && moveToNextField)
                                {
                                    await parent.MoveToNextField();
                                }
                            }
                        }
                        else if (moveToNextField)
                        {
                            await parent.MoveToNextField();
                        }
                    }
                    else
                    {
                        // When this single-value first rule fails and the field is not always
                        // valid, no second rule runs and focus stays on the cell.
                        IValidationRuleResult result = Field.ValidationRule.Execute(parent.Document, tempRes, 0, pr, CancellationToken.None, SrcApplications.ValidationPortal, docProcess);
                        parent.RefreshAllFields();
                        if (result.IsValidAll || Field.IsAlwaysValid)
                        {
                            if (Field.ValidationRule2 != null)
                            {
                                if (Field.ValidationRule2 is IValidationRuleMulti)
                                {
                                    result = (Field.ValidationRule2 as IValidationRuleMulti).ExecuteMulti(null, parent.Document.ExtractionResults.Results, docProcess, 0, pr, CancellationToken.None, parent.Settings, tableRowIndex);
                                    parent.RefreshAllFields();
                                    if (result.IsValidAll == false && !Field.IsAlwaysValid)
                                    {
                                        if (parent.LastValidatedAlternative == Alternative)
                                        {
                                            parent.ExecuteLookupValidationRule(Field.ValidationRule2 as CEActValidation.Settings.ValidationRules.ValidationRuleLookup, tableRowIndex);
                                            parent.LastValidatedAlternative = null;
                                        }
                                        else
                                        { 
                                            parent.LastValidatedAlternative = Alternative;
                                        }
                                    }
                                    else if (moveToNextField)
                                    {
                                        await parent.MoveToNextField();
                                    }
                                }
                                else
                                {

                                    result = Field.ValidationRule2.Execute(parent.Document, tempRes, 0, pr, CancellationToken.None, SrcApplications.ValidationPortal, docProcess);
                                    parent.RefreshAllFields();
                                    if ((result.IsValidAll || Field.IsAlwaysValid) && moveToNextField)
                                    {
                                        await parent.MoveToNextField();
                                    }
                                }
                            }
                            else if (moveToNextField)
                            {
                                await parent.MoveToNextField();
                            }
                        }
                    }

                }
                else
                {
                    // With no rule, the rule outcome is reset to undecided, and moving depends
                    // only on the alternative's overall validity.
                    Alternative.IsValidationRuleValid = null;
                    if (Alternative.IsValidationValid && moveToNextField)
                    {
                        await parent.MoveToNextField();
                    }
                }
            }
            catch (Exception err)
            {
                parent.BaseParent.SendError("Message_Error_FieldValidation", [DisplayName]);
                Alternative.IsValidationRuleValid = false;
                Alternative.ErrDescription = err.Message;
            }
            // Once any result is flagged as needing a refresh, the flags on all results are
            // cleared.
            if (parent.Document != null)
            {
                if (parent.Document.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                {
                    parent.Document.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }
            }
            // Every path that completes returns true, so callers must read IsValid to learn the
            // outcome.
            return true;

        }
        /// <summary>
        /// Error text, validity and modification live on the shared Alternative; these members only
        /// forward to it and are left out of JSON.
        /// </summary>
        [JsonIgnore]
        public override string ErrDescription => Alternative.ErrDescription;
        [JsonIgnore]
        public override bool IsValid => Alternative.IsValidationValid;
        [JsonIgnore]
        public override bool IsModified { get => Alternative.IsValidationModified; set => Alternative.IsValidationModified = value; }
    }
}
