using System;

/// <summary>
/// Marks a shape's draw weight in GameplayManager: the label the editor shows for it and the name
/// of the field that holds it.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ProbabilityFieldAttribute : Attribute
{
  public readonly string Label;
  public readonly string FieldName;

  public ProbabilityFieldAttribute(string label, string fieldName)
  {
    Label = label;
    FieldName = fieldName;
  }
}
