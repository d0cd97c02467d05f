/*
 * Drives a day/night shadow Animator through an integer "CampShadowState" parameter, gated by a
 * "Lock" bool on the same Animator, and tracks whether a transition is running. StartNight and
 * StartDay set the state and raise IsAnimationRunning; OnNightStart and OnDayStart notify
 * subscribers and clear it again. SetNight and SetDay jump straight to a final pose without
 * touching the flag. The two events stay null until an add or remove listener call creates them.
 */
using UnityEngine;
using UnityEngine.Events;

public class CampShadow : MonoBehaviour
{
    public Animator      animator;

    /// <summary>
    /// OnNightStart and RemoveAllListeners use ?. so an event that was never created is simply
    /// skipped.
    /// </summary>
    private UnityEvent   nightEndEvent;
    private UnityEvent   dayEndEvent;

    public bool IsAnimationRunning { get; private set; }

    public void StartNight()
    {
        // While "Lock" is true the request is dropped and IsAnimationRunning keeps its old value.
        if (!animator.GetBool("Lock"))
        {
            animator.SetInteger("CampShadowState", 1);
            IsAnimationRunning = true;
        }
    }

    public void StartDay(bool fastStart = false)
    {
        if (!animator.GetBool("Lock"))
        {
            if (!fastStart)
                animator.SetInteger("CampShadowState", 2);
            else
                animator.SetInteger("CampShadowState", 3);

            IsAnimationRunning = true;
        }
    }

    public void SetNight()
    {
        // Normalized time 1 starts the state at its end, so the night pose shows at once with no
        // transition and IsAnimationRunning is not set.
        animator.Play("CampShadowNight", 0, 1);
    }
    
    public void SetDay()
    {
        animator.Play("CampShadowDay", 0, 1);
    }

    public void Pause(bool pause)
    {
        // Speed 0 freezes the Animator on its current frame; unpausing always restores speed 1,
        // not any earlier custom speed.
        animator.speed = pause ? 0 : 1;
    }

    public void LockState(bool lockState)
    {
        animator.SetBool("Lock", lockState);
    }

    public bool GetLockState()
    {
        return animator.GetBool("Lock");
    }

    private void OnNightStart()
    {
        nightEndEvent?.Invoke();
        IsAnimationRunning = false;
    }

    private void OnDayStart()
    {
        dayEndEvent?.Invoke();
        IsAnimationRunning = false;
    }

    public void AddNightStartListener(UnityAction action)
    {
        if (nightEndEvent == null) 
            nightEndEvent = new UnityEvent();

        if (action != null)
            nightEndEvent.AddListener(action);
    }

    public void AddDayStartListener(UnityAction action)
    {
        if (dayEndEvent == null) 
            dayEndEvent = new UnityEvent();

        if (action != null)
            dayEndEvent.AddListener(action);
    }
    
    public void RemoveNightStartListener(UnityAction action)
    {
        if (nightEndEvent == null) 
            nightEndEvent = new UnityEvent();

        if (action != null)
            nightEndEvent.RemoveListener(action);
    }

    public void RemoveDayStartListener(UnityAction action)
    {
        if (dayEndEvent == null) 
            dayEndEvent = new UnityEvent();

        if (action != null)
            dayEndEvent.RemoveListener(action);
    }

    public void RemoveAllListeners()
    {
        nightEndEvent?.RemoveAllListeners();
        dayEndEvent?.RemoveAllListeners();
    }
}
