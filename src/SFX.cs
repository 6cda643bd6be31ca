/*
 * Sound effect keys for AudioManager.Instance.PlaySFX, as used here for monster steps, thunder and
 * page slides.
 */
using UnityEngine;

public enum SFX
{
    PageSlide,
    StartLevel,
    PlayerStep,
    PlayerBonk,
    TorchLeft,
    TorchRight,
    TorchLoop,
    RevolverOpen,
    RevolverClose,
    DeployMap,
    GunShot,
    MonsterDeath,
    MonsterPounce,
    MonsterStep,
    MonsterWaterStep,
    Victory,
    Click,
    TensionRiser,
    TensionRiserFast,
    MonsterWoodStep,
    Thunder,
    EndingSong,
    EndingFlash
}
