/*
 * Plays the game's sound effects from one persistent object reachable through Instance. One-off
 * clips go through PlaySingle or PlayOneShot, which share a short same-clip cooldown and an
 * override mode. A separate loop source carries continuous sounds, and callers can register their
 * own sources so that volume and pause reach them as well. The item methods map an item name
 * string to an inspector-assigned clip and pass it to PlaySingle. Volume is stored in PlayerPrefs
 * under "SoundVolume" and applied in Awake, so efxSources and efxLoopSource must be assigned
 * before this object wakes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class SoundManager : MonoBehaviour {

	/// <summary>
	/// Pool of sources for one-off clips. Element 0 also carries PlayOneShot and override clips, so
	/// the array needs at least one entry.
	/// </summary>
	public AudioSource[] efxSources;
	public AudioSource efxLoopSource;
	/// <summary>
	/// Holds sources owned by other objects, registered through AddToSoundList so that volume
	/// changes and pause reach them. The list is created in Awake, so registration has to come
	/// after that.
	/// </summary>
	List<AudioSource> audioSourceList;

	#region sound public args
	[Header("------ SFX ------")]

	[Header("-Item-")]
	public AudioClip ac_clear_dead_fish;
	public AudioClip ac_clear_dead_pig;
	public AudioClip ac_clear_dead_grass;

	[Header("-UI-")]
	public AudioClip ac_illegal;
	public AudioClip ac_click;
	
	[Space(15)]
	[Header("-Dead-")]
	public AudioClip ac_dead_fish;
	public AudioClip ac_dead_pig;
	public AudioClip ac_deadGrass;
	
	[Space(15)]
	[Header("-Dig-")]
	public AudioClip ac_digging_loop;
	public AudioClip ac_digging_done_rock;
	public AudioClip ac_digging_done_water;

	[Space(15)]
	[Header("-Feed-")]
	public AudioClip ac_feed_carn_fish;
	public AudioClip ac_feed_herb_fish;
	public AudioClip ac_feed_pig;
	public AudioClip ac_feed_cow;
	public AudioClip ac_feed_sheep;
	public AudioClip ac_feed_chicken;

	[Space(15)]
	[Header("-Fish Dying -")]
	public AudioClip ac_fish_dying_loop;

	[Space(15)]
	[Header("-Harvest-")]
	public AudioClip ac_harvest_fish;
	public AudioClip ac_harvest_grass;
	public AudioClip ac_harvest_hyacinth;
	public AudioClip ac_harvest_pig;
	public AudioClip ac_harvest_cow;
	public AudioClip ac_harvest_sheep;
	public AudioClip ac_harvest_chicken;
	public AudioClip ac_harvest_tree;

	[Space(15)]
	[Header("-Place-")]
	public AudioClip ac_new_carn_fish;
	public AudioClip ac_new_herb_fish;
	public AudioClip ac_new_grass;
	public AudioClip ac_new_hyacinth;
	public AudioClip ac_new_pig;
	public AudioClip ac_new_cow;
	public AudioClip ac_new_sheep;
	public AudioClip ac_new_chicken;
	public AudioClip ac_new_tree;
	public AudioClip ac_new_plots;
	public AudioClip ac_newpool;

	[Space(15)]
	[Header("-Task-")]
	public AudioClip ac_task_scroll_down;
	public AudioClip ac_task_scroll_up;
	public AudioClip ac_task_complete;

	[Space(15)]
	[Header("-Overwatch-")]
	public AudioClip ac_fertilize;
	public AudioClip ac_collectManure;
	public AudioClip ac_buyer_complete;
	public AudioClip ac_tileFertilizeDown;
	public AudioClip ac_progress;

	[Header("-Season Sound-")]
	public AudioClip ac_seasonSpring;
	public AudioClip ac_seasonSummer;
	public AudioClip ac_seasonAutumn;
	public AudioClip ac_seasonWinter;

	[Header("-Random Clip Arrays-")]
	public AudioClip[] ac_progress_clips;
	/// <summary>
	/// PlayFertilizerDegradeSound indexes this array by the integer value of TileStatus, so its
	/// order must follow that enum.
	/// </summary>
	public AudioClip[] ac_tileFertilizerDown_clips;
	public AudioClip[] ac_star_clips;
	public AudioClip[] ac_buyer_ready_clips;

    #endregion

    #region sound private args
    private static SoundManager instance;
	/// <summary>
	/// While inBuffer is set, PlaySingle and PlayOneShot drop a clip equal to sfxInBuffer. Other
	/// clips still play.
	/// </summary>
	private bool inBuffer = false;
	/// <summary>
	/// Number of frames SameSoundCooldown keeps inBuffer set after a clip starts.
	/// </summary>
	private int frameBuffer = 5;
	[SerializeField] private AudioClip sfxInBuffer = null;

	/// <summary>
	/// While set, PlaySingle and PlayOneShot drop every clip except overrideClip.
	/// OverrideClipCooldown clears it once the override clip's length has passed.
	/// </summary>
	private bool sfxOverride = false;
	[SerializeField] private AudioClip overrideClip;
	private Coroutine overrideCooldown;

    #endregion

	public static SoundManager Instance {
		get {
			return instance;
		}
	}

    //------------------------------------------------------------     Awake

    private void Awake() {
		// The first instance stays as Instance, and any later copy destroys its own GameObject.
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
		} else {
			instance = this;
		}

		DontDestroyOnLoad(this.gameObject);

		audioSourceList = new List<AudioSource>();

		// turn off the sfx override var
		sfxOverride = false;
		overrideClip = null;

		// read in saved volume
		float vol = PlayerPrefs.GetFloat("SoundVolume", 1.0f);

		// set volume
		ValueChangeCheck(vol);
	}

	// sound bar var
	public void ValueChangeCheck(float vol) {
		// save the val to the player prefs
		PlayerPrefs.SetFloat("SoundVolume", vol);

		// change sfx vol
		efxLoopSource.volume = vol;
		foreach (AudioSource src in efxSources) {
			src.volume = vol;
		}
		
		// Registered sources follow the volume slider along with the manager's own sources.
		foreach (AudioSource audioSource in audioSourceList) {
			audioSource.volume = vol;
		}
    }
	/// <summary>
	/// New sources start at the saved volume instead of waiting for the next slider change. Sources
	/// already in the list are skipped, so it never holds duplicates.
	/// </summary>
	public void AddToSoundList(AudioSource[] newSources) {
		// also read in saved volume
		float vol = PlayerPrefs.GetFloat("SoundVolume", 1.0f);

		foreach (AudioSource source in newSources) {
			if(!audioSourceList.Contains(source)) {
				source.volume = vol;
				audioSourceList.Add(source);
			}
		}
	}
	public void PlayProgress(int index){
		// For example, with three star clips an index of 3 or higher returns without playing
		// anything.
		if(index >= ac_star_clips.Length) return;
		PlaySingle(ac_star_clips[index]);
	}
	public void RemoveFromSoundList(AudioSource[] Sources) {
		foreach(AudioSource source in Sources) {
			if(audioSourceList.Contains(source)) {
				audioSourceList.Remove(source);
			}
		}
	}
	/// <summary>
	/// Pause reaches the loop source, the pool and every registered source. unPauseAllTheSounds
	/// resumes each of them from where it stopped.
	/// </summary>
	public void pauseAllTheSounds() {
		efxLoopSource.Pause();
		foreach (AudioSource src in efxSources) {
			src.Pause();
		}
		
		foreach (AudioSource audioSource in audioSourceList) {
			audioSource.Pause();
		}
	}

	public void unPauseAllTheSounds() {
		efxLoopSource.UnPause();
		foreach (AudioSource src in efxSources) {
			src.UnPause();
		}

		foreach (AudioSource audioSource in audioSourceList) {
			audioSource.UnPause();
		}
	}

    //------------------------------------------------------------     UI

    public void PlayClick() {
		PlaySingle(ac_click);
	}
	public void PlayIllegal() {
		PlaySingle(ac_illegal);
	}

    //-------------------------------------------------    OverWatch

    public void PlayFertilize() {
		PlaySingle(ac_fertilize);
	}
	public void PlayCollectManure() {
		PlaySingle(ac_collectManure);
	}
	public void PlayFertilizerDegradeSound(TileStatus status) {
		// A status whose enum value is 2 plays the third clip in the array.
		int index = (int)status;
		Instance.PlaySingle(ac_tileFertilizerDown_clips[index]);
    }

	//-------------------------------------------------    Player

	public void PlayDigOnce(string itemName) {
		// Names that are not matched fall back to the grass clearing clip, and "vegefish" shares
		// the fish clip.
		AudioClip ac = null;

		if(itemName.Equals("meatfish")){
			ac = ac_clear_dead_fish;
		}else if(itemName.Equals("pig")){
			ac = ac_clear_dead_pig;
		}else if(itemName.Equals("vegefish")){
			ac = ac_clear_dead_fish;
		}else if(itemName.Equals("waterflower")){
			ac = ac_clear_dead_grass;
		}else if(itemName.Equals("wheat")){
			ac = ac_clear_dead_grass;
		}else{
			ac = ac_clear_dead_grass;
		}

		if(ac) PlaySingle(ac);
	}

	public void PlayDigLoop() {
		PlayLoop(ac_digging_loop);
	}

	public void PlayDigDone(TileType tileType) {
		// Grass plays the new-pool clip, and tile types other than these three play nothing.
		if (tileType == TileType.Grass){
			PlaySingle(ac_newpool);
		}
		else if (tileType == TileType.Rock) {
			PlaySingle(ac_digging_done_rock);
		}
		else if (tileType == TileType.Pool) {
			PlaySingle(ac_digging_done_water);
		}
	}

	public void PlayFeedSound(string itemName) {
		// A name that is not listed leaves ac null, so nothing plays. The same happens when the
		// matching clip field is unassigned, because the Unity object test is false.
		AudioClip ac = null;

		if(itemName.Equals("meatfish")){
			ac = ac_feed_carn_fish;
		}else if(itemName.Equals("pig")){
			ac = ac_feed_pig;
		}else if(itemName.Equals("vegefish")){
			ac = ac_feed_herb_fish;
		}else if(itemName.Equals("cow")){
			ac = ac_feed_cow;
		}else if(itemName.Equals("chicken")){
			ac = ac_feed_chicken;
		}else if(itemName.Equals("sheep")){
			ac = ac_feed_sheep;
		}

		if(ac) PlaySingle(ac);
	}

	public void PlayPlaceSound(string itemName) {
		AudioClip ac = null;
		// Only these nine names produce a sound. Any other name leaves ac null.
		if(itemName.Equals("meatfish")){
			ac = ac_new_carn_fish;
		}else if(itemName.Equals("pig")){
			ac = ac_new_pig;
		}else if(itemName.Equals("vegefish")){
			ac = ac_new_herb_fish;
		}else if(itemName.Equals("waterflower")){
			ac = ac_new_hyacinth;
		}else if(itemName.Equals("wheat")){
			ac = ac_new_grass;
		}else if(itemName.Equals("cow")){
			ac = ac_new_cow;
		}else if(itemName.Equals("chicken")){
			ac = ac_new_chicken;
		}else if(itemName.Equals("sheep")){
			ac = ac_new_sheep;
		}else if(itemName.Equals("appletree")){
			ac = ac_new_tree;
		}

		if(ac) PlaySingle(ac);
	}

	public void PlayHarvestSound(string itemName) {
		// Both fish names share one harvest clip. Unlisted names play nothing.
		AudioClip ac = null;

		if(itemName.Equals("meatfish")){
			ac = ac_harvest_fish;
		}else if(itemName.Equals("pig")){
			ac = ac_harvest_pig;
		}else if(itemName.Equals("vegefish")){
			ac = ac_harvest_fish;
		}else if(itemName.Equals("waterflower")){
			ac = ac_harvest_hyacinth;
		}else if(itemName.Equals("wheat")){
			ac = ac_harvest_grass;
		}else if(itemName.Equals("cow")){
			ac = ac_harvest_cow;
		}else if(itemName.Equals("chicken")){
			ac = ac_harvest_chicken;
		}else if(itemName.Equals("sheep")){
			ac = ac_harvest_sheep;
		}else if(itemName.Equals("appletree")){
			ac = ac_harvest_tree;
		}

		if(ac) PlaySingle(ac);
	}

	/// <summary>
	/// The clip plays on the caller's own source rather than the pool, so each hungry item can be
	/// stopped separately through StopHungryLoop. Fish and livestock names both get
	/// ac_fish_dying_loop, and a null source or an unlisted name changes nothing.
	/// </summary>
	public void PlayHungryLoop(string itemName, AudioSource audioSource){
		AudioClip ac = null;

		if(itemName.Equals("meatfish") || itemName.Equals("vegefish")) {
			ac = ac_fish_dying_loop;
		}else if(itemName.Equals("pig") || itemName.Equals("chicken") || itemName.Equals("sheep") || itemName.Equals("cow")){
			ac = ac_fish_dying_loop;
		}

		if(ac && audioSource) {
			audioSource.clip = ac;
			audioSource.Play();
		}
	}

	public void StopHungryLoop(AudioSource audioSource){
		if(audioSource){
			audioSource.Stop();
		}
	}


	public void PlayDeadSound(string itemName) {
		AudioClip ac = null;

		// Livestock names share the pig clip, while "waterflower" and unlisted names play nothing.
		if(itemName.Equals("meatfish")){
			ac = ac_dead_fish;
		}else if(itemName.Equals("pig") || itemName.Equals("chicken") || itemName.Equals("sheep") || itemName.Equals("cow")){
			ac = ac_dead_pig;
		}else if(itemName.Equals("vegefish")){
			ac = ac_dead_fish;
		}else if(itemName.Equals("wheat") || itemName.Equals("appletree")){
			ac = ac_deadGrass;
		}

		if(ac) PlaySingle(ac);
	}


    //------------------------------------------------------------     AudioClip Player


    public void PlaySingle(AudioClip clip) {
		// Element 0 is the starting baseline for the search that picks the busy source with the
		// largest playback time.
		AudioSource source = efxSources[0];
		// if this has been played recently, do nothing
		if (inBuffer) {
			if (clip == sfxInBuffer) {
				return;
			}
		}
		// if override is on, only let the overriding clip play
		if (sfxOverride) {
			if (clip != overrideClip) {
				Debug.Log("Audio: Overridden SFX: " + clip.name);
				return;
			}
		}

		// play the sound
		sfxInBuffer = clip;
		// The cooldown starts before a source is chosen, so repeats are blocked even when the clip
		// cuts off a busy source.
		StartCoroutine("SameSoundCooldown");
		// If no source is idle, the loop leaves source at the busy source with the largest playback
		// time, and that one is cut off for the new clip. Example: times 0.2, 1.5 and 0.9 seconds
		// pick the source at 1.5. Each StartCoroutine here launches its own cooldown, so an older
		// one can clear inBuffer early.
		for (int i = 0; i < efxSources.Length; i++) {
			if (!efxSources[i].isPlaying) {
				efxSources[i].Stop();
				efxSources[i].clip = clip;
				efxSources[i].Play();

				return;
			}
			else if(efxSources[i].time > source.time){
				source = efxSources[i];
			}
		}
		source.Stop();
		source.clip = clip;
		source.Play();
	}

	/// <summary>
	/// Unlike PlaySingle, this layers the clip on efxSources[0] with AudioSource.PlayOneShot, so it
	/// does not cut off what that source is already playing.
	/// </summary>
	public void PlayOneShot(AudioClip clip) {
		// if this has been played recently, do nothing
		if (inBuffer) {
			if (clip == sfxInBuffer) {
				Debug.Log("Audio: Prevented Simultaneous SFX");
				return;
			}
		}
		// if override is on, only let the overriding clip play
		if (sfxOverride) {
			if (clip != overrideClip) {
				Debug.Log("Audio: Overridden SFX: " + clip.name);
				return;
			}
		}

		// play the sound
		sfxInBuffer = clip;
		StartCoroutine("SameSoundCooldown");
		efxSources[0].PlayOneShot(clip);
	}
	
	public void PlayLoop(AudioClip clip) {
		// There is a single loop source, so a new loop replaces the current clip, and StopLoop
		// ends it.
		efxLoopSource.clip = clip;
		efxLoopSource.Play();
	}

	public void PlayRandomSoundFromArray(AudioClip[] soundArray) {
		// The integer Random.Range excludes its upper bound, so an array of 4 gives an index from
		// 0 to 3. The array must hold at least one clip.
		int index = Random.Range(0, soundArray.Length);
		PlaySingle(soundArray[index]);
	}
	
	IEnumerator ExecuteAfterTime(float time, UnityAction task) {
		// WaitForSeconds counts scaled time, so delayed sounds wait longer while Time.timeScale is
		// below 1 and wait indefinitely while it is 0.
		yield return new WaitForSeconds(time);
		task();
	}

	public void PlayOneShotAfterTime(AudioClip clip, float timer) {
		// The cooldown and override checks run when the delay ends, not when the sound is
		// scheduled.
		StartCoroutine(ExecuteAfterTime(timer, delegate {
			PlayOneShot(clip);
		}));
	}

	public void PlaySingleAfterTime(AudioClip clip, float timer) {
		StartCoroutine(ExecuteAfterTime(timer, delegate {
			PlaySingle(clip);
		}));
	}

	public void StopLoop() {
		efxLoopSource.Stop();
	}

	// another method to prevent spamming sounds, using an in buffer bool switch
	public IEnumerator SameSoundCooldown() {
		// Each yield of null waits one frame, so with frameBuffer at 5 the flag stays set for five
		// frames.
		inBuffer = true;
		for (int i = 0; i < frameBuffer; i++) {
			yield return null;
		}
		inBuffer = false;
	}

	//------------------------------------------------------------     Season_sound

	public void ChangeSeason(Season newSeason) {
		switch (newSeason) {
			case Season.Spring:
				break;

			case Season.Summer:
				break;

			case Season.Autumn:
				break;

			case Season.Winter:
				break;
		}
	}

	public void SFXOverride(AudioClip clip){
		sfxOverride = true;
		overrideClip = clip;
		Debug.Log("Audio: SFXOverride called: " + clip.name);
		// The override clip plays directly on element 0, so it bypasses the cooldown and override
		// checks in PlaySingle and PlayOneShot.
		efxSources[0].PlayOneShot(clip);
		// A second override restarts the cooldown for its own clip.
		if (overrideCooldown != null) StopCoroutine(overrideCooldown);
		overrideCooldown = StartCoroutine(OverrideClipCooldown());
	}
	IEnumerator OverrideClipCooldown() {
		float timer = 0;
		// The override lasts exactly the clip's length in scaled time, counted frame by frame. A
		// clip of 2.4 seconds at 60 fps holds for about 144 frames.
		while(timer < overrideClip.length) {
			timer += Time.deltaTime;
			yield return null;
		}
		// Clearing both fields lets every clip through again.
		sfxOverride = false;
		overrideClip = null;
	}
}
