/*
 * Plays one looping background track and one-shot effects through two AudioSources, looking clips
 * up by name. Awake creates any missing source, indexes the clips and applies the saved mute and
 * volume settings. The mute setters write back to PlayerPrefsManager; the volume setters do not.
 * The last background volume is kept so RoomInOut can silence the music and then restore it.
 */
using System.Collections.Generic;
using UnityEngine;

// 배경음 하나와 효과음(eSound 이름의 clip)을 AudioSource로 재생한다.
public class SoundManager : MonoSingleton<SoundManager>
{
    public AudioSource m_audioBgm;
    public AudioSource m_audioEffect;
    public AudioClip[] m_clips;

    public bool IS_JACKPOT_SOUND { get; set; }

    Dictionary<string, AudioClip> m_mapClip = new Dictionary<string, AudioClip>();
    float m_fBgmVolume;

    void Awake()
    {
        if (m_audioBgm == null)
            m_audioBgm = gameObject.AddComponent<AudioSource>();
        if (m_audioEffect == null)
            m_audioEffect = gameObject.AddComponent<AudioSource>();
        if (m_clips != null)
            foreach (AudioClip clip in m_clips)
                m_mapClip[clip.name] = clip;

        m_audioBgm.loop = true;
        IS_JACKPOT_SOUND = PlayerPrefsManager.IS_JACKPOT_SOUND;
        SetMuteBgm(PlayerPrefsManager.MUTE_BGM);
        SetMuteEffect(PlayerPrefsManager.MUTE_SOUND);
        SetBgmVolume(PlayerPrefsManager.VOLUME_BGM);
        SetSoundVolume(PlayerPrefsManager.VOLUME_SOUND);
    }

    AudioClip GetClip(string name)
    {
        AudioClip clip;
        if (!m_mapClip.TryGetValue(name, out clip))
            Debug.LogWarningFormat("# SoundManager : no clip {0}", name);
        return clip;
    }

    public void PlayBgm(string name)
    {
        m_audioBgm.clip = GetClip(name);
        m_audioBgm.Play();
    }

    public void PlayEffect(eSound e)
    {
        // The enum value's name must match a clip name exactly.
        m_audioEffect.clip = GetClip(e.ToString());
        m_audioEffect.PlayOneShot(m_audioEffect.clip);
    }

    // 방을 나가 있는 동안(백그라운드) 배경음을 줄인다.
    public void RoomInOut(bool bOut)
    {
        // Restores the remembered volume rather than the source's current one, so going out and
        // back in returns to the user's setting.
        m_audioBgm.volume = bOut ? 0f : m_fBgmVolume;
    }

    public void SetBgmVolume(float v)
    {
        m_fBgmVolume = v;
        m_audioBgm.volume = v;
    }

    public void SetSoundVolume(float v)
    {
        m_audioEffect.volume = v;
    }

    public void SetMuteBgm(bool mute)
    {
        m_audioBgm.mute = mute;
        PlayerPrefsManager.MUTE_BGM = mute;
    }

    public void SetMuteEffect(bool mute)
    {
        m_audioEffect.mute = mute;
        PlayerPrefsManager.MUTE_SOUND = mute;
    }
}
