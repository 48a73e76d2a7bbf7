using UnityEngine;
using MaterialID = MaterialManager.MaterialID;

/// <summary>
/// Switches a piece's look through MaterialManager: the standard material, the highlight that marks
/// a possible match, and the combo look of a piece being cleared, which is the highlight kept until
/// the piece is gone.
/// </summary>
public class MaterialBehaviour : MonoBehaviour
{
  public void ResetMaterial()
  {
    MaterialManager.Instance.SetMaterial(gameObject, MaterialID.StandardPieceMaterial);
  }

  public void SetHighlightMaterial()
  {
    MaterialManager.Instance.SetMaterial(gameObject, MaterialID.HighlightPieceMaterial);
  }

  public void SetComboMaterial()
  {
    MaterialManager.Instance.SetMaterial(gameObject, MaterialID.HighlightPieceMaterial);
  }
}
