/*
 * Makes the attached Button show its Google icon, hides the Game Center one, and points the
 * button's transitions at the shown image.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialButton : MonoBehaviour
{
  public Image GoogleImage;
  public Image GameCenterImage;

  Button button;

  void Awake()
  {
    button = GetComponent<Button>();
    setup(true);
  }

  private void setup(bool isGoogle)
  {
    Image show = isGoogle ? GoogleImage : GameCenterImage;
    Image hide = isGoogle ? GameCenterImage : GoogleImage;
    show.gameObject.SetActive(true);
    hide.gameObject.SetActive(false);
    button.targetGraphic = show;
  }
}
