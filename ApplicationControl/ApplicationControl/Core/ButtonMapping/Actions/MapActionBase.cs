namespace ApplicationControl.Core.ButtonMapping.Actions
{
  /// <summary>
  /// Abstract class is the base class for all map actions. 
  /// </summary>
  public abstract class MapActionBase
  {
    public override string ToString()
    {
      return DisplayName;
    }

    // Call to deep copy this action - typically for the edit button mapping page.
    public abstract MapActionBase CloneDeep();

    // Returns the human readable name of this action.  A string is fine to use as-is (is not external-resource-bundled).
    public virtual string DisplayName { get; set; }
  }
}
