/*
 * Binds the music and sound sliders to the music and sound managers, and each time the panel is
 * enabled sets them to the volumes saved in PlayerPrefs, or to 1 when none is stored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class SoundSettingDisplay: MonoBehaviour
    {
        [SerializeField]
        private Slider musicSlider;
        [SerializeField]
        private Slider soundSlider;

        private void Awake()
        {
            Debug.Log("Awake");
            musicSlider.onValueChanged.AddListener(MusicVolumeChange);
            soundSlider.onValueChanged.AddListener(SoundVolumeChange);
        }

        private void OnEnable()
        {

            // Full volume applies when no preference has been saved yet.
            float soundVolume = 1.0f;
            float musicVolume = 1.0f;
            //从配置文件获取之前存储的
            if (PlayerPrefs.HasKey("MusicVolume"))
            {
                musicVolume = PlayerPrefs.GetFloat("MusicVolume");
            }
            if (PlayerPrefs.HasKey("SoundVolume"))
            {
                soundVolume = PlayerPrefs.GetFloat("SoundVolume");
            }
            // When the loaded value differs from the slider's, setting it raises onValueChanged,
            // so the listeners added in Awake pass the volume on to the managers.
            musicSlider.value = musicVolume;
            soundSlider.value = soundVolume;
        }

        private void OnDestroy()
        {
            musicSlider.onValueChanged.RemoveListener(MusicVolumeChange);
            soundSlider.onValueChanged.RemoveListener(SoundVolumeChange);
        }

        private void MusicVolumeChange(float vol)
        {
            MusicManager.Instance.ValueChangeCheck(vol);
        }

        private void SoundVolumeChange(float vol)
        {
            SoundManager.Instance.ValueChangeCheck(vol);
        }

    }
