/*
 * Shows one payline's 1-based number and its pattern image, and swaps the label color between the
 * editor color and TextColorLocked. UpdateColors looks up the payline through the owning
 * PaylinesScreen and asks the PaylineTextureRenderer instance for an image. It then puts that
 * image on whichever of the quad or UI image is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class SinglePaylineDisplay : MonoBehaviour
{
    public PaylinesScreen PaylineScreen;

    public MeshRenderer QuadDisplayNew;
    public RawImage DisplayUI;
    
    public TextMesh LineNumberLabel;
    public Text LineNumberLabelUI;

    [Tooltip("If player still has this payline locked, change to this color. The color when unlocked is the one set on the object in the editor.")]
    public Color TextColorLocked;

    private Material quadMatUnlocked;
    private Color textColorUnlocked;

    private Transform[] sortedCells; // sorted by X

    void Awake()
    {
        // Reads the label color set in the editor as the unlocked color. The TextMesh label is
        // used if present, else the UI Text.
        textColorUnlocked = LineNumberLabel != null ? LineNumberLabel.color : LineNumberLabelUI.color;
    }

    internal void UpdateColors(int rows, int PaylineIndex, bool isLocked)
    {
        if (LineNumberLabelUI != null)
        {
            LineNumberLabelUI.color = isLocked ? TextColorLocked : textColorUnlocked;
            LineNumberLabelUI.text = string.Empty + (PaylineIndex+1);
        }

        // PaylineIndex must be a valid index into the screen's Lines, because it picks the cell
        // pattern that is drawn.
        var pl = PaylineScreen.Lines[PaylineIndex];
        Debug.Log("pl=" + PrintLists.Print(pl.CellIndices) + ", rows=" + rows + ", locked=" + isLocked);
        var paylineTex = PaylineTextureRenderer.GetInstance();
        var paylineIxs = pl.CellIndices;
        // The flag passed is the reverse of isLocked. If it returns null, both targets keep their
        // old texture.
        var img = paylineTex.GetImage(rows, paylineIxs, !isLocked);

        if (img != null)
        {
            if (QuadDisplayNew != null)
            {
                QuadDisplayNew.material.mainTexture = img;
            }

            if (DisplayUI != null)
            {
                DisplayUI.texture = img;
            }
        }
    }
}
