/*
 * Acts as the single persistent audio hub. Its many public event methods each pair a serialized
 * AudioSource, or one supplied by the caller, with a clip. All of them go through the private
 * PlaySound, which checks the sound setting and a suspend counter before replacing the source's
 * clip and playing it. Battle audio is driven through one exposed mixer parameter and a per-source
 * checker table. ResetBattleSounds creates that table, so it must run before
 * AddBattleAudioChecker, PauseBattleSounds or ResumeBattleSounds. FadeBattleSounds lowers the
 * parameter with a DOTween sequence, and pause/resume remember the level to come back to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Hellboy;
using UnityEngine;
using UnityEngine.Audio;
using Utils;

public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// Values written to the exposed battle mixer parameter: -80 mutes it and 0 restores the normal
	/// level.
	/// </summary>
	private const float MixerMuteVolume = -80F;
	private const float MixerNormalVolume = 0F;

	/// <summary>
	/// Must match the name of a parameter exposed on mainAudioMixer.
	/// </summary>
	private const string BattleVolumeParam = "BattleVolume";
	private const float BattleFadeVolume = -24F;
	/// <summary>
	/// Duration in seconds of the DOTween fade from the current level down to BattleFadeVolume.
	/// </summary>
	private const float BattleSoundFadeTime = 5F;

	/// <summary>
	/// Set by the first instance in Awake and never cleared in this class.
	/// </summary>
	public static SoundManager Instance { get; private set; }
	/// <summary>
	/// Read on every play, so changing the saved setting takes effect on the next sound.
	/// </summary>
	private bool IsSoundOn => Settings.Instance.LocalSave.IsSoundOn;

	[SerializeField] private AudioSource battleFinalWaveSource;
	[SerializeField] private AudioSource lootSource;
	[SerializeField] private AudioSource guiAdditSource;
	[SerializeField] private AudioSource zombieDeathSource;
	[SerializeField] private AudioSource humanDeathSource;
	[SerializeField] private AudioSource bigZombieDeathSource;
	[SerializeField] private AudioSource barrelSource;
	[SerializeField] private AudioSource humanAttackSource;
	[SerializeField] private AudioSource zombieAttackSource;
	[SerializeField] private AudioSource buffSource;
	[SerializeField] private AudioSource vanKickSource;
	[SerializeField] private AudioSource useMedkitSource;
	[SerializeField] private AudioSource rewardMenuCountingSource;
	[SerializeField] private AudioSource battleEffectsSource;
	[SerializeField] private List<AudioSource> starSources;

	[SerializeField] private AudioClip lootClip;
	[SerializeField] private AudioClip buttonTapClip;
	[SerializeField] private AudioClip gainRankMenuOpen;
	[SerializeField] private AudioClip menuOpen;
	[SerializeField] private AudioClip enterTheMap;
	[SerializeField] private AudioClip startMissionClip;
	[SerializeField] private AudioClip startMissionWithoutFuelClip;
	[SerializeField] private AudioClip finalWaveClip;
	[SerializeField] private AudioClip rewardExplosionClip;
	[SerializeField] private AudioClip rewardGainedClip;
	[SerializeField] private AudioClip newQuestClip;

	[SerializeField] private List<AudioClip> commonZombieDeath;
	[SerializeField] private List<AudioClip> commonHumanManDeath;
	[SerializeField] private List<AudioClip> commonHumanWomenDeath;
	[SerializeField] private List<AudioClip> grenadeZombieDeath;
	[SerializeField] private List<AudioClip> bigZombieDeath;

	[SerializeField] private AudioClip starClip;

	[SerializeField] private List<AudioClip> barricadeHitList;

	[SerializeField] private AudioClip meleeAttackZombie;
	[SerializeField] private AudioClip meleeCritAttack;

	[SerializeField] private AudioClip useMedkitClip;

	[SerializeField] private AudioClip clipWeaponPistol;
	[SerializeField] private AudioClip clipWeaponRifle;
	[SerializeField] private AudioClip clipWeaponSpas;
	[SerializeField] private AudioClip clipWeaponShotgun;
	[SerializeField] private AudioClip clipWeaponUzi;
	[SerializeField] private AudioClip clipWeaponMp5;
	[SerializeField] private AudioClip clipWitchCry;
	[SerializeField] private AudioClip clipSmoker;
	[SerializeField] private List<AudioClip> busClipList;
	[SerializeField] private List<AudioClip> busDoorsClipList;
	[SerializeField] private AudioClip baseExplosion;
	[SerializeField] private AudioClip vanKick;
	[SerializeField] private AudioClip bossKick;
	[SerializeField] private AudioClip molotovClip;
	[SerializeField] private AudioClip finalWaveStart;
	[SerializeField] private AudioClip battleLoose;
	[SerializeField] private AudioClip barrelHit;
	[SerializeField] private AudioClip barrelExplosion;
	[SerializeField] private AudioClip rangeHit;
	[SerializeField] private AudioClip minigunClip;
	[SerializeField] private AudioClip clipChestFall;
	[SerializeField] private AudioClip upgradeClip;
	[SerializeField] private AudioClip busSprayClip;
	[SerializeField] private List<AudioClip> busPartMount;
	[SerializeField] private AudioClip lightning;
	[SerializeField] private AudioClip buffBattleClip;

	[SerializeField] private AudioMixer mainAudioMixer;
	[SerializeField] private AudioClip poisonDamage;
	[SerializeField] private AudioClip kamikazeCharge;
	[SerializeField] private AudioClip flamethrower;
	[SerializeField] private AudioClip fireDamage;
	/// <summary>
	/// Initialized in Awake with this class's PlaySound as its callback, so its sounds obey the
	/// same on/suspend gate.
	/// </summary>
	[SerializeField] private SoundList meleeAttacksHumans;
	[SerializeField] private List<AudioClip> zombiepediaPageTurnList;
	[SerializeField] private List<AudioClip> zombiepediaPageFastTurn;
	[SerializeField] private AudioClip zombiepediaOutsitePage;
	[SerializeField] private AudioClip rewardMenuCountingClip;
	[SerializeField] private AudioClip telecineticBlast;
	[SerializeField] private AudioClip zombieDogDeath;
	[SerializeField] private AudioClip freezeBlast;
	[SerializeField] private AudioClip unitSmalllExplosion;
	[SerializeField] private AudioClip sawLoop;
	[SerializeField] private AudioClip sawRelease;
	[SerializeField] private AudioClip sawStart;
	[SerializeField] private AudioClip shielderSneeze;
	[SerializeField] private AudioClip grenadeBlast;

	private AudioMixerGroup masterSoundGroup;
	private AudioMixerGroup battleSoundGroup;
	private AudioSource musicAudioSource;

	/// <summary>
	/// Its OnKill callback sets it back to null, so a non-null value means a fade sequence exists
	/// that has not been killed.
	/// </summary>
	private Sequence battleFadeTween;
	/// <summary>
	/// The level ResumeBattleSounds writes back. ResetBattleSounds sets it to 0, and
	/// PauseBattleSounds sets it to BattleFadeVolume when it interrupts a fade.
	/// </summary>
	private float resumeBattleVolume;
	/// <summary>
	/// Maps each battle source to a predicate that takes the pause flag and returns whether that
	/// source should be playing.
	/// </summary>
	private Dictionary<AudioSource, Func<bool, bool>> battleAudioCheckers;

	/// <summary>
	/// Scratch list reused by GetRandomArrayElement and cleared on each call.
	/// </summary>
	private List<int> possibleSounds = new List<int>();
	/// <summary>
	/// -1 means no clip has been chosen yet, so every index is eligible the first time.
	/// </summary>
	private int lastZombiepediaPageTurnSoundPlayed = -1;
	private int lastZombiepediaFastPageTurnSound = -1;
	private int lastBarricadeHitSoundPlayed = -1;
	/// <summary>
	/// Nested suspends stack, and sounds stay blocked until every increase has been matched by a
	/// decrease.
	/// </summary>
	private int suspendSoundsCounter;

	private void Awake()
	{
		// A later copy destroys itself, so the first instance and its state stay alive across
		// scene loads.
		if(Instance != null)
		{
			DestroyImmediate(gameObject);
			return;
		}

		Instance = this;
		DontDestroyOnLoad(gameObject);

		// An empty path matches every group. First throws if no group is named Battle or Master.
		var soundsGroups = mainAudioMixer.FindMatchingGroups(string.Empty);
		battleSoundGroup = soundsGroups.First(x => x.name == "Battle");
		masterSoundGroup = soundsGroups.First(x => x.name == "Master");
		// Throws if the SoundList has no clips or no AudioSource components.
		meleeAttacksHumans.Init(PlaySound);
	}

	public void Init()
	{
		gameObject.SetActive(true);
	}

	public void DoLoot()
	{
		PlaySound(lootSource, lootClip);
	}

	public void ButtonTap()
	{
		PlaySound(lootSource, buttonTapClip);
	}

	public void MenuShow()
	{
		PlaySound(guiAdditSource, menuOpen);
	}

	public void EnterTheMap()
	{
		PlaySound(guiAdditSource, enterTheMap);
	}

	public void NewQuest()
	{
		PlaySound(guiAdditSource, newQuestClip);
	}

	public void GainRankOrUnit()
	{
		PlaySound(lootSource, gainRankMenuOpen);
	}

	public void Upgrade()
	{
		PlaySound(guiAdditSource, upgradeClip);
	}

	public void RewardExplosion()
	{
		PlaySound(guiAdditSource, rewardExplosionClip);
	}

	public void RewardGained()
	{
		PlaySound(guiAdditSource, rewardGainedClip);
	}

	public void StartMission()
	{
		PlaySound(guiAdditSource, startMissionClip);
	}

	public void StartMissionWithoutFuel()
	{
		PlaySound(lootSource, startMissionWithoutFuelClip);
	}

	public void PlayChestFall()
	{
		PlaySound(guiAdditSource, clipChestFall);
	}

	public void PlayBusSpray()
	{
		PlaySound(guiAdditSource, busSprayClip);
	}

	public void PlayBusPartMount(bool isMounted)
	{
		// Index 0 is used for mounting and index 1 for unmounting, so the list needs at least two
		// clips.
		PlaySound(guiAdditSource, isMounted ? busPartMount[0] : busPartMount[1]);
	}

	public void PlayZombiepediaPageFlip(bool fastFlip)
	{
		AudioClip audioClip = null;

		if(fastFlip)
		{
			// Each list keeps its own last index, so neither flip speed repeats its previous clip
			// back to back.
			audioClip = GetRandomArrayElement(zombiepediaPageFastTurn, ref lastZombiepediaFastPageTurnSound);
		}
	    else
		{
			audioClip = GetRandomArrayElement(zombiepediaPageTurnList, ref lastZombiepediaPageTurnSoundPlayed);
		}

		PlaySound(guiAdditSource, audioClip);
	}

	public void PlayZombiepediaOutsidePage()
	{
		PlaySound(guiAdditSource, zombiepediaOutsitePage);
	}

	public void UseMedkit()
	{
		PlaySound(useMedkitSource, useMedkitClip);
	}

	public void FinalWave()
	{
		PlaySound(guiAdditSource, finalWaveClip);
	}

	public void BuffBattle()
	{
		PlaySound(buffSource, buffBattleClip);
	}

	public void Star()
	{
		// If every star source is busy the star sound is dropped, because forcePlaying stays
		// false.
		PlayOnFreeAudioSource(starSources, starClip);
	}

	public void CommonZombieDeath()
	{
		// The integer Random.Range excludes its maximum, giving an index from 0 to Count-1.
		var clip = commonZombieDeath[UnityEngine.Random.Range(0, commonZombieDeath.Count)];
		PlaySound(zombieDeathSource, clip);
	}

    public void DogZombieDeath()
    {
		PlaySound(zombieDeathSource, zombieDogDeath);
	}

    public void GrenadeZombieDeath()
    {
		var clip = grenadeZombieDeath[UnityEngine.Random.Range(0, grenadeZombieDeath.Count)];
		PlaySound(zombieDeathSource, clip);
	}

	public void BigZombieDeath()
	{
		PlaySound(bigZombieDeathSource, bigZombieDeath[UnityEngine.Random.Range(0, bigZombieDeath.Count)]);
	}

	public void PlayHumanDeath(CreatureTemplate.CreatureGender gender)
	{
		var list = (gender == CreatureTemplate.CreatureGender.Female) ? commonHumanWomenDeath : commonHumanManDeath;
		var clip = list[UnityEngine.Random.Range(0, list.Count)];
		PlaySound(humanDeathSource, clip);
	}

	public void BarricadeAttacked(List<AudioSource> audioSources)
	{
		// When every source the caller passes is busy, the hit sound is dropped.
		PlayOnFreeAudioSource(audioSources, GetRandomArrayElement(barricadeHitList, ref lastBarricadeHitSoundPlayed));
	}

	public void BarrelHit()
	{
		PlaySound(barrelSource, barrelHit);
	}

	public void SmallExplosion(AudioSource source)
	{
		PlaySound(source, unitSmalllExplosion);
	}

	public void NitrogenExplosion()
	{
		PlaySound(barrelSource, freezeBlast);
	}

	public void BarrelExplosion()
	{
		PlaySound(barrelSource, barrelExplosion);
	}

	public void PoisonDamage(AudioSource source)
	{
		PlaySound(source, poisonDamage);
	}

	public void PlayFireDamage(ICommonBehaviour dealer)
	{
		var zombieDealer = dealer as CommonUnitBehaviour;
		// A unit plays on its own source, but only when that source is idle, so burning does not
		// cut off another sound. Any dealer that is neither a unit nor a barrel plays nothing.
		if(zombieDealer != null && zombieDealer.BattleUnit != null)
		{
			if(!zombieDealer.BattleUnit.AudioSource.isPlaying)
			{
			PlaySound(zombieDealer.BattleUnit.AudioSource, fireDamage);
			}
			return;
		}
		var barrelDealer = dealer as BarrelBehaviour;
		if(barrelDealer != null)
		{
			PlaySound(barrelSource, fireDamage);
			return;
		}
	}

	public void MeleeHit(bool isCritical, ICommonBehaviour dealer)
	{
		// Human melee hits use the SoundList bag, or the crit clip when critical. A null dealer
		// falls into the zombie branch.
		if(dealer != null && (dealer.Type == UnitType.Human))
		{
			var clip = isCritical ? meleeCritAttack : null;
			meleeAttacksHumans.PlaySound(clip);
		}
		else
		{
			var clip = isCritical ? meleeCritAttack : meleeAttackZombie;
						var source = zombieAttackSource;
			PlaySound(source, clip);
		}
	}

	public void RangeHit()
	{
		PlaySound(humanAttackSource, rangeHit);
	}

	public void WeaponShoot(AudioSource source, Weapon.WeaponType type)
	{
		AudioClip audio;
		switch (type)
		{

			case Weapon.WeaponType.Pistol:
				audio = clipWeaponPistol;
				break;

			case Weapon.WeaponType.Shotgun:
				audio = clipWeaponShotgun;
				break;

			case Weapon.WeaponType.Mp5:
				audio = clipWeaponMp5;
				break;

			case Weapon.WeaponType.Uzi:
				audio = clipWeaponUzi;
				break;

			case Weapon.WeaponType.Rifle:
				audio = clipWeaponRifle;
				break;

			case Weapon.WeaponType.Spas:
				audio = clipWeaponSpas;
				break;

			case Weapon.WeaponType.Smoker:
				audio = clipSmoker;
				break;

			// Weapon types not listed here make no shot sound.
			default:
				return;
		}
		PlaySound(source, audio);
	}

	public void PlaySaw(SawSoundController.State state, AudioSource source)
	{
		switch (state)
		{
			// State None stops the source instead of playing a clip.
			case SawSoundController.State.None:
				StopPlaying(source);
				break;

			case SawSoundController.State.Start:
				PlaySound(source, sawStart);
				break;

			case SawSoundController.State.Loop:
				PlaySound(source, sawLoop);
				break;

			case SawSoundController.State.Release:
				PlaySound(source, sawRelease);
				break;
		}
	}

	public void WitchCry(AudioSource source)
	{
		PlaySound(source, clipWitchCry);
	}

	public void PlayBusSound(AudioSource source, CommonCar.State busState)
	{
		// Index 0 is slowing and index 1 is moving. Other bus states leave the source unchanged.
		switch (busState)
		{
			case CommonCar.State.Slows:
				PlaySound(source, busClipList[0]);
				break;

			case CommonCar.State.Moving:
				PlaySound(source, busClipList[1]);
				break;
		}
	}

	public void PlayBaseExplosion(AudioSource audioSource)
	{
		PlaySound(audioSource, baseExplosion);
	}

	public void PlayVanKick()
	{
		PlaySound(vanKickSource, vanKick);
	}

	public void PlayBusDoors(AudioSource source, bool areDoorsOpen)
	{
		PlaySound(source, areDoorsOpen ? busDoorsClipList[0] : busDoorsClipList[1]);
	}

	public void PlayBossKick(AudioSource source)
	{
		PlaySound(source, bossKick);
	}

	public void PlayLightning(AudioSource source)
	{
		PlaySound(source, lightning);
	}

	public void PlayMolotov(AudioSource source)
	{
		PlaySound(source, molotovClip);
	}

	public void PlayBattleLoose()
	{
		PlaySound(lootSource, battleLoose);
	}

	public void PlayMinigun(AudioSource source)
	{
		// A call made while the source is still playing does not restart the minigun clip.
		if(source.isPlaying)
		{
			return;
		}
		PlaySound(source, minigunClip);
	}

	public void PlayKamikazeCharge(AudioSource source)
	{
		PlaySound(source, kamikazeCharge);
	}

	public void PlayFlamethrower(AudioSource source)
	{
		PlaySound(source, flamethrower);
	}

	public void PlayRewardMenuCounting()
	{
		PlaySound(rewardMenuCountingSource, rewardMenuCountingClip);
	}

	public void PlayTelecineticBlast(AudioSource source)
	{
		PlaySound(source, telecineticBlast);
	}

	public void PlayShielderSneeze(AudioSource source)
	{
		PlaySound(source, shielderSneeze);
	}

	public void PlayGrenadeBlast()
	{
		PlaySound(battleEffectsSource, grenadeBlast);
	}

	public void PlayFinalWaveStart()
	{
		PlaySound(battleFinalWaveSource, finalWaveStart);
	}

	public void StopPlaying(AudioSource source)
	{
		if (source.isPlaying)
		{
			source.Stop();
		}
	}

	public void SetBattleMixerGroupToSource(AudioSource source)
	{
		source.outputAudioMixerGroup = battleSoundGroup;
	}

	public void SetMasterMixerGroupToSource(AudioSource source)
	{
		source.outputAudioMixerGroup = masterSoundGroup;
	}

	public void ResetBattleSounds()
	{
		if(battleFadeTween != null)
		{
			// Kill(false) stops the fade without jumping to its end value. The SetFloat below then
			// overrides whatever level the fade had reached.
			battleFadeTween.Kill(false);
		}
		mainAudioMixer.SetFloat(BattleVolumeParam, MixerNormalVolume);
		resumeBattleVolume = MixerNormalVolume;
		// Replaces the table, dropping every checker registered before.
		battleAudioCheckers = new Dictionary<AudioSource, Func<bool, bool>>();
	}

	public void AddBattleAudioChecker(AudioSource source, Func<bool, bool> checker)
	{
		// Each source may have only one checker, and a second registration throws.
		if(battleAudioCheckers.ContainsKey(source))
		{
			throw new Exception("Already have checker for audioSource");
		}

		battleAudioCheckers.Add(source, checker);
	}

	public void ResumeBattleSounds()
	{
		AudioPlayer.Instance.ResumeMusic();

		if(battleFadeTween != null)
		{
			battleFadeTween.Kill(false);
		}
		// This restores the saved level but does not restart an interrupted fade. After a pause
		// during a fade, for example, the volume comes back at -24 and stays there.
		mainAudioMixer.SetFloat(BattleVolumeParam, resumeBattleVolume);
		UpdateBattleSources(false);
	}

	public void PauseBattleSounds()
	{
		AudioPlayer.Instance.PauseMusic();

		// If no fade is active, resumeBattleVolume keeps its earlier value, which is 0 after a
		// reset or -24 once a pause has interrupted a fade.
		if(battleFadeTween != null)
		{
			battleFadeTween.Kill(false);
			resumeBattleVolume = BattleFadeVolume;
		}
		mainAudioMixer.SetFloat(BattleVolumeParam, MixerMuteVolume);
		UpdateBattleSources(true);
	}

	private void UpdateBattleSources(bool pause)
	{
		// A destroyed AudioSource compares equal to null in Unity. The keys are copied to an array
		// first because the dictionary cannot be changed while it is being enumerated.
		foreach(var key in battleAudioCheckers.Where(pair  => pair.Key == null).Select(c => c.Key).ToArray())
		{
			battleAudioCheckers.Remove(key);
		}

		foreach (var pair in battleAudioCheckers)
		{
			var source = pair.Key;
			// A source is changed only when its playing state differs from the checker's answer:
			// it is paused if playing, and unpaused otherwise.
			var shouldPlay = pair.Value(pause);
			if(shouldPlay == source.isPlaying)
			{
				continue;
			}

			if(source.isPlaying)
			{
				source.Pause();
			}
			else
			{
				source.UnPause();
			}
		}
	}

	/// <summary>
	/// This getter and SetBattleVolume below let DOTween.To animate the mixer parameter.
	/// </summary>
	private float GetBattleVolume()
	{
		mainAudioMixer.GetFloat(BattleVolumeParam, out var result);
		return result;
	}

	private void SetBattleVolume(float v)
	{
		mainAudioMixer.SetFloat(BattleVolumeParam, v);
	}

	public void FadeBattleSounds()
	{
		// While a fade is already active, further calls are ignored instead of starting a second
		// tween.
		if(battleFadeTween != null)
		{
			return;
		}

		// The tween runs from the current mixer value. Starting at 0, it reaches -24 after 5
		// seconds.
		battleFadeTween = DOTween.Sequence()
		  .OnKill(() =>
		  {
			  battleFadeTween = null;
		  });

		battleFadeTween
		   .Append(DOTween.To(GetBattleVolume, SetBattleVolume, BattleFadeVolume, BattleSoundFadeTime)
		   );
	}

	private bool CanPlaySound()
	{
		if(!IsSoundOn || suspendSoundsCounter > 0)
		{
			return false;
		}

		return true;
	}

	private void PlaySound(AudioSource source, AudioClip clip)
	{
		if(!CanPlaySound())
		{
			return;
		}

		// A source without a mixer group only logs a warning and still plays.
		if(source.outputAudioMixerGroup == null || string.IsNullOrEmpty(source.outputAudioMixerGroup.name))
		{
			UnityEngine.Debug.LogWarning("Source haven't outputAudioMixerGroup! Source name: " + source.name);
		}

		// This replaces whatever clip the source was playing and resets its volume to 1 on every
		// play.
		source.clip = clip;
		source.volume = 1F;
		source.Play();
	}

	public void IncreaseSuspendSoundsCounter()
	{
		suspendSoundsCounter++;
	}

	public void DecreaseSuspendSoundsCounter()
	{
		// Throws on a decrease with no matching increase, so the counter never goes below zero.
		if(suspendSoundsCounter == 0)
		{
			throw new InvalidOperationException("SoundManager, suspendSoundsCounter is 0");
		}

		suspendSoundsCounter--;
	}

	public AudioClip GetRandomArrayElement(List<AudioClip> soundList, ref int lastPlayedSoundIndex)
	{
		// Copied into a local so the lambda can use it, since C# lambdas cannot capture a ref
		// parameter.
		int lastSound = lastPlayedSoundIndex;

		possibleSounds.Clear();
		// All indices except the last one used. With three clips and a last index of 1, the
		// candidates are 0 and 2.
		possibleSounds.AddRange(Enumerable.Range(0, soundList.Count).Where(x => x != lastSound));

		lastPlayedSoundIndex = possibleSounds[UnityEngine.Random.Range(0, possibleSounds.Count)];

		return soundList[lastPlayedSoundIndex];
	}

	private void PlayOnFreeAudioSource(List<AudioSource> audioSources, AudioClip audioClip, bool forcePlaying = false)
	{
		// Uses the first idle source in list order. When all are busy, forcePlaying sends the clip
		// to element 0, which interrupts that source.
		AudioSource source = audioSources.FirstOrDefault(x => !x.isPlaying);

		if (source != null)
		{
			PlaySound(source, audioClip);
		}
		else if(forcePlaying)
		{
			PlaySound(audioSources[0], audioClip);
		}
	}

	public AudioSource PlayWWWMusic(AudioClip musicClip)
	{
		
		// The music source is created once on first use as a looping child object routed to the
		// Master group. It is returned so the caller can control it.
		if(musicAudioSource == null)
		{
			var newSource = new GameObject("musicAudioSource");
			newSource.transform.SetParent(transform, false);
			musicAudioSource = newSource.AddComponent<AudioSource>();
			musicAudioSource.loop = true;

			SetMasterMixerGroupToSource(musicAudioSource);
		}

		// Music goes through the same gate as other sounds, so it does not start while sound is
		// off or suspended.
		PlaySound(musicAudioSource, musicClip);

		return musicAudioSource;
	}
}
