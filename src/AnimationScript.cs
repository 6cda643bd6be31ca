/*
 * Gives other objects public entry points that play sounds through the shared AudioManager, fire a
 * gunshot effect, and pass victory, game-over and main-menu requests to the assigned GameScript.
 */
using UnityEngine;

public class AnimationScript : MonoBehaviour
{
    [SerializeField] private GameScript gameScript;
    [SerializeField] private ParticleSystem gunshotParticles;
    [SerializeField] private GameObject gunFlash;

    public void PlaySoundEffect(SFX clip)
    {
        AudioManager.Instance.PlaySFX(clip);
    }

    public void PlayLoop(SFX clip)
    {
        AudioManager.Instance.PlayLoop(clip);
    }

    public void GunshotEffect()
    {
        gunshotParticles.Play();
        gunFlash.SetActive(true);
        // Invoke uses scaled game time, so the flash stays visible for 0.05 seconds of game time
        // before FlashOff hides it again.
        Invoke(nameof(FlashOff), 0.05f);
    }

    private void FlashOff()
    {
        gunFlash.SetActive(false);
    }

    public void Victory()
    {
        gameScript.Victory();
    }

    public void GameOver()
    {
        gameScript.GameOver();
    }

    public void BackToMainMenu()
    {
        gameScript.GotoMainMenu();
    }
}
