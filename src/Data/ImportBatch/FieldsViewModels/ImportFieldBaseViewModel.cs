/*
 * Holds one import field's definition and an ExtractionResult with its current value, and exposes
 * display and validation state for a data-entry form. Selecting the field switches its CSS class,
 * border colour and border thickness together. Writes to Value go to the result and are mirrored
 * into its first alternative. ValidateField runs the field's validation rule against that result,
 * and IsValid and ErrDescription read the outcome back. Dispose drops the Parent and Field
 * references.
 */
using System;
using System.Linq;
using CEActExtraction.Settings;
using CECommon.Interfaces;
using CECommon.Structures;
using CEImport;

namespace CyteNix.Data.ImportBatch.FieldsViewModels
{
  public abstract class ImportFieldBaseViewModel : IDisposable
  {
    protected internal bool DisableFieldChangedEvent { get; set; }
    private bool isSelection;
    private string displayName;

    public ImportFieldBaseViewModel(ApiImportField field, ImportFieldsViewModel parent)
    {
      Field = field;
      Parent = parent;
      ExtractionResult = new ExtractionResult();
    }

    public ApiImportField Field { get; set; }
    public ImportFieldsViewModel Parent { get; set; }
    protected ExtractionResult ExtractionResult { get; set; }

    public bool IsSelection
    {
      get => isSelection;
      set
      {
        // Class is derived here, but it is also virtual and settable on its own; any later
        // assignment to IsSelection overwrites a Class set directly.
        isSelection = value;

        if (isSelection) Class = "field-combobox-selected";
        else Class = "";
      }
    }

    public virtual string Class { get; set; }

    public string Name => Field?.Name;

    public virtual string DisplayName
    {
      // An unset or empty display name falls back to the field's own name, so assigning ""
      // restores Field.Name.
      get => !string.IsNullOrEmpty(displayName) ? displayName : Field.Name;
      set => displayName = value;
    }

    /// <summary>
    /// Selected fields get a blue brush and a thickness of 3. Unselected ones get a null brush and
    /// a thickness of 2.
    /// </summary>
    public virtual string BorderBrush => IsSelection ? "rgba(90, 141, 237, 1)" : null;

    public int BorderThickness => IsSelection ? 3 : 2;

    public virtual bool IsReadOnly => Field.IsReadOnly;

    public virtual string Value
    {
      get => ExtractionResult.Value;
      set
      {
        // Null writes and writes of the current value are ignored, so a null can never clear the
        // value and an unchanged value leaves the alternatives untouched.
        if (value != null && !value.Equals(ExtractionResult.Value))
        {
          ExtractionResult.Value = value;

          // The first alternative is kept in step with Value. First() throws
          // InvalidOperationException if the result has no alternatives.
          ExtractionResult.Alternatives.First().DisplayValue = value;
        }
      }
    }

    public virtual string ErrDescription
    {
      // The result's error text is shown only while the field is invalid, so a field that is
      // valid, ignored or read-only reports "".
      get { return IsValid ? "" : ExtractionResult.ErrDescription; }
    }

    /// <summary>
    /// A read-only field always counts as valid, whatever the validation outcome says.
    /// </summary>
    public virtual bool IsValid =>
      ExtractionResult.IsValidationValid || ExtractionResult.IsValidationFieldIgnored || Field.IsReadOnly;

    internal virtual void ValidateField()
    {
      try
      {
        var prg = new Progress<ProgressMessage>();
        ExtractionResult.Value = Value;

        if (Field.ValidationRule != null)
        {
          IValidationRuleResult result = null;
          // The rule receives a new WorkflowDocument and a new BaseDocumentProcess with index 0,
          // not any live batch state.
          result = Field.ValidationRule.Execute(new WorkflowDocument(), ExtractionResult, 0, prg, default, default,
            new BaseDocumentProcess(), null);
          if (result.IsValidAll)
          {
          }
        }
        else
        {
          // With no rule configured, the first alternative's flag is reset to null, meaning
          // neither valid nor invalid.
          ExtractionResult.Alternatives.First().IsValidationRuleValid = null;
        }
      }
      catch (Exception e)
      {
        // A failure inside the rule does not propagate. Instead every alternative is marked
        // invalid and carries the exception message.
        foreach (var alt in ExtractionResult.Alternatives)
        {
          alt.IsValidationRuleValid = false;
          alt.ErrDescription = e.Message;
        }
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // Repeated Dispose calls return here, so the cleanup runs once.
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

    private bool isDisposed;
  }
}
