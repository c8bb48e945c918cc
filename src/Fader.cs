/*
 * Eases a value over time. FadeIn or FadeOut picks the direction. Each Update(delta) moves the
 * elapsed time up or down, clamps it to [0, m_duration] and runs the normalized time through the
 * easing curve into Factor. The state settles to FadedIn or FadedOut at either end. In those
 * states Update does nothing, so the owner must call Update every frame while fading.
 */
using System;
using Utils.Math;

[Serializable]
public class Fader {
    public enum FadeState {
        FadedIn,
        FadedOut,
        FadingIn,
        FadingOut
    }

    [UnityEngine.SerializeField]
    private float m_duration = 1.0f;

    private float m_factor;

    private float m_elapsedTime;
    [UnityEngine.SerializeField]
    private Ease.EasingType m_easingType;

    private FadeState m_fadeState = FadeState.FadedOut;

    public bool IsFading {
        get {
            // Depends on enum order: the two fading states are declared after FadedOut.
            return (int)m_fadeState > (int)FadeState.FadedOut;
        }
    }

    public FadeState State {
        get {
            return m_fadeState;
        }
    }

    public float Factor {
        get {
            return m_factor;
        }
    }

    public void FadeIn() {
        m_fadeState = FadeState.FadingIn;
    }

    public void FadeOut() {
        m_fadeState = FadeState.FadingOut;
    }

    public void Update(float delta) {
        switch (m_fadeState) {
            case FadeState.FadingIn:
                m_elapsedTime += delta;
                Fade();
                break;

            case FadeState.FadingOut:
                m_elapsedTime -= delta;
                Fade();
                break;

            default:
                break;
        }
    }

    private void Fade() {
        if (m_elapsedTime >= m_duration) {
            m_fadeState = FadeState.FadedIn;
        }
        else if (m_elapsedTime <= 0) {
            m_fadeState = FadeState.FadedOut;
        }
        m_elapsedTime = UnityEngine.Mathf.Clamp(m_elapsedTime, 0.0f, m_duration);
        m_factor = Ease.DoEase(UnityEngine.Mathf.Clamp01(m_elapsedTime / m_duration), m_easingType);
    }
}
