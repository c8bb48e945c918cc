/*
 * Slides this transform and m_insideObject together by 0.2 units along local x over 0.4 seconds,
 * toggling between closed and open on each OpenClose call. Calls made while a slide runs are
 * ignored. m_isOpen flips only when a slide completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Schubladenbehavior : MonoBehaviour {
    private Vector3 m_initialPos;
    private Vector3 m_openedPos;

    private bool m_isOpen = false;
    private bool m_isAnimating = false;

    public Transform m_insideObject;
    private Vector3 m_insideObjInitialPos;
    private Vector3 m_insideObjOpenedPos;
    
    private void Start() {
        m_initialPos = transform.localPosition;
        // Both end poses are captured once at Start in each transform's parent space, so the
        // drawer and its contents move in step.
        m_openedPos = m_initialPos + new Vector3(0.2f, 0, 0);

        m_insideObjInitialPos = m_insideObject.localPosition;
        m_insideObjOpenedPos = m_insideObjInitialPos + new Vector3(0.2f, 0, 0);
    }

    public void OpenClose() {
        // Ignoring calls mid-slide keeps two coroutines from writing the same positions at once.
        if (!m_isAnimating) {
            if (m_isOpen) {
                StartCoroutine(AnimateClose());
            }
            else {
                StartCoroutine(AnimateOpen());
            }
        }
    }

    private IEnumerator AnimateOpen() {
        m_isAnimating = true;
        float start = Time.time;
        float end = start + 0.4f;
        while (Time.time < end) {
            // t runs from 0 to just under 1. At 0.2 s, t = 0.5 and the drawer is 0.1 out. There is
            // no final snap, so it stops a hair short of the open pose.
            float t = (Time.time - start) / 0.4f;
            transform.localPosition = Vector3.Lerp(m_initialPos, m_openedPos, t);
            m_insideObject.localPosition = Vector3.Lerp(m_insideObjInitialPos, m_insideObjOpenedPos, t);
            yield return null;
        }

        m_isOpen = true;
        m_isAnimating = false;
    }
    
    private IEnumerator AnimateClose() {
        m_isAnimating = true;
        float start = Time.time;
        float end = start + 0.4f;
        while (Time.time < end) {
            float t = (Time.time - start) / 0.4f;
            transform.localPosition = Vector3.Lerp(m_openedPos, m_initialPos, t);
            m_insideObject.localPosition = Vector3.Lerp(m_insideObjOpenedPos, m_insideObjInitialPos, t);
            yield return null;
        }
        m_isOpen = false;
        m_isAnimating = false;
    }
}
