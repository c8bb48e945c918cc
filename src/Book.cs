/*
 * Drives a page-flipping book whose pages show checkpoint screenshots and text, using three
 * animators. FlipForward, FlipBack and OpenBookOnCheckpointPage move a page index that runs from
 * -2 (closed) through -1 (open, first page unturned) to the last checkpoint. The flip methods fire
 * animator triggers only when every animator rests at the end of a state and no pause is active.
 * ChangePage swaps which render textures the page quads show. UpdatePageTextures then feeds the
 * active checkpoint's images to UI RawImages and aims the page camera at the matching render
 * texture, so the camera draws the new page's content.
 */
using System.Collections.Generic;
using System.Resources;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class Book : MonoBehaviour 
{
    public Animator m_bookAnimator;
    public Animator m_pageAnimator;
    public Animator m_secondPageAnimator;

    /// <summary>
    /// Each pair of facing sides shares one render texture. Start sets the back of one page to the
    /// left half and the front of the next page to the right half, using scale 0.5 with offsets 0
    /// and 0.5.
    /// </summary>
    public Renderer m_page0backSide;
    public Renderer m_page1frontSide;
    public Renderer m_page1backSide;
    public Renderer m_page2frontSide;
    /// <summary>
    /// Timed pause window: CanFlipPages stays false until Time.time passes start plus duration. It
    /// works apart from m_pauseInteraction, which holds until it is cleared.
    /// </summary>
    float m_interactionDisabledStartTime;
    float m_interactionDisabledDuration;
    bool m_pauseInteraction;

    public Camera m_pageRTCamera;
    /// <summary>
    /// Start reads indices 0 and 1, so at least two textures are needed. ChangePage and
    /// UpdatePageTextures wrap page numbers onto this array with modulo.
    /// </summary>
    public RenderTexture[] m_pageRT;

    /// <summary>
    /// These images are what m_pageRTCamera draws into the render texture of the active page.
    /// </summary>
    public RawImage m_checkpointImage;
    public RawImage m_textImage;

    bool prevHatLeft;
    bool prevHatRight;

    readonly int FLIP_FORWARD = 1;
    readonly int FLIP_BACKWARD = -1;
    /// <summary>
    /// These are compared with AnimatorStateInfo.fullPathHash, so the names must match the state
    /// paths on layer 0 of the animator controllers.
    /// </summary>
    readonly int IDLE_HASH = Animator.StringToHash("Base Layer.Idle");
    readonly int BOOK_CLOSED_HASH = Animator.StringToHash("Base Layer.BookClosed");
    readonly int BOOK_OPENED_HASH = Animator.StringToHash("Base Layer.BookOpened");
    readonly int TRIGGER_BOOK_OPEN = Animator.StringToHash("BookOpen");
    readonly int TRIGGER_BOOK_CLOSE = Animator.StringToHash("BookClose");
    readonly int PAGE_LEFT_HASH = Animator.StringToHash("Base Layer.PageLeft");
    readonly int PAGE_RIGHT_HASH = Animator.StringToHash("Base Layer.PageRight");

    readonly string m_bookAnimatorOpenTrigger = "OpenBook";
    readonly string m_bookAnimatorCloseTrigger = "CloseBook";
    readonly string m_bookAnimatorResetToOpenTrigger = "ResetToOpen";
    readonly string m_pageAnimatorFlipTrigger = "FlipPage";
    readonly string m_pageAnimatorResetTrigger = "ResetPage";
    readonly string m_pageAnimatorFlipForwardTrigger = "FlipForward";
    readonly string m_pageAnimatorFlipBackwardTrigger = "FlipBackward" ;
    readonly string m_pageAnimatorResetToRightTrigger = "ResetToRight";
    readonly string m_pageAnimatorResetToLeftTrigger = "ResetToLeft";

    List<Checkpoint> m_currentCheckpoints = new List<Checkpoint>();
    /// <summary>
    /// -2 means closed, -1 means open with the first page unturned, and 0 and up index
    /// m_currentCheckpoints.
    /// </summary>
    [SerializeField]
    int m_currentPage = -2;

    public bool CanInteractWithBook
    {
        get 
        {
            // Before the checkpoint manager has started, only page 0 counts as interactive. For
            // example, with 5 checkpoints and the manager not started, pages 1 to 4 return false.
            return ActivePageIndex >= 0 && ActivePageIndex < (CheckpointManager.Instance.Started ? m_currentCheckpoints.Count : 1) && CanFlipPages;
        }
    }

    public bool CanFlipPages
    {
        get { return Time.time > m_interactionDisabledStartTime + m_interactionDisabledDuration && !m_pauseInteraction; }
    }

    public bool IsFatalityPageCheckpoint
    {
        get
        {
            // True only for the death and game-over return reasons. Any other reason, or an index
            // off the checkpoint list, gives false.
            if(ActivePageIndex >= 0 && ActivePageIndex < m_currentCheckpoints.Count)
                return m_currentCheckpoints[ActivePageIndex].m_backToBookReason == BackToBookReason.DeadDrowned || 
                   m_currentCheckpoints[ActivePageIndex].m_backToBookReason == BackToBookReason.DeadWolf || 
                   m_currentCheckpoints[ActivePageIndex].m_backToBookReason == BackToBookReason.DeadBalanceFailed || 
                m_currentCheckpoints[ActivePageIndex].m_backToBookReason == BackToBookReason.DeadCapeGliding || 
                m_currentCheckpoints[ActivePageIndex].m_backToBookReason == BackToBookReason.GameOverGoodEnding || 
                m_currentCheckpoints[ActivePageIndex].m_backToBookReason == BackToBookReason.GameOverBadEnding;
            return false;
        }
    }

    public int ActivePageIndex
    {
        get { return m_currentPage; }
        private set { m_currentPage = value; }
    }

    void Start()
    {
        m_page0backSide.material.mainTexture = m_pageRT[0];
        m_page0backSide.material.mainTextureScale = new Vector2(0.5f, 1);
        m_page0backSide.material.mainTextureOffset = new Vector2(0, 0);

        m_page1frontSide.material.mainTexture = m_pageRT[0];
        m_page1frontSide.material.mainTextureScale = new Vector2(0.5f, 1);
        m_page1frontSide.material.mainTextureOffset = new Vector2(0.5f, 0);

        // ActivePageIndex still holds its serialized value here, -2 by default. In that case the
        // range check skips the checkpoint image and the camera target.
        UpdatePageTextures(0);

        m_page1backSide.material.mainTexture = m_pageRT[1];
        m_page1backSide.material.mainTextureScale = new Vector2(0.5f, 1);
        m_page1backSide.material.mainTextureOffset = new Vector2(0, 0);
                      
        m_page2frontSide.material.mainTexture = m_pageRT[1];
        m_page2frontSide.material.mainTextureScale = new Vector2(0.5f, 1);
        m_page2frontSide.material.mainTextureOffset = new Vector2(0.5f, 0);

        // Without a checkpoint manager the list stays empty, so no page is in range and no
        // checkpoint content is shown.
        if (null != CheckpointManager.Instance)
        {
            m_currentCheckpoints = CheckpointManager.Instance.GetCheckpointBookData();
        }

        // Blocks flips for the first three seconds after Start through the timed window.
        PauseBookInteraction(3);
    }

	/// <summary>
	/// Holds interaction off until called again with false, separately from the timed overload.
	/// </summary>
	public void PauseBookInteraction(bool b)
	{
		m_pauseInteraction = b;
	}

    public void PauseBookInteraction(float duration)
    {
        m_interactionDisabledStartTime = Time.time;
        m_interactionDisabledDuration = duration;
    }
	
    /// <summary>
    /// Reloads the list and opens at the position of the manager's back-to-book checkpoint, matched
    /// with ==. If nothing matches, the loop leaves the index at Count, one past the last page.
    /// </summary>
    public void OpenBookOnCheckpointPage()
    {
        m_currentCheckpoints = CheckpointManager.Instance.GetCheckpointBookData();
        int checkPointIndex = 0;
        for (checkPointIndex = 0; checkPointIndex < m_currentCheckpoints.Count; ++checkPointIndex)
        {
            if (m_currentCheckpoints[checkPointIndex] == CheckpointManager.Instance.m_backToBookCheckpoint)
            {
                Debug.Log("FOUND CKPOINT at index " + checkPointIndex);
                break;
            }
        }
        Debug.Log("OPEN BOOK ON PAGE  " + checkPointIndex);
        OpenBookOnPage(checkPointIndex);
    }

    void OpenBookOnPage(int page)
    {
        // Starts one below the target because ChangePage(FLIP_FORWARD) increments first. For page
        // 3 this sets 2, and ChangePage then moves to 3 and loads its textures.
        ActivePageIndex = page - 1;

        // Reset is only needed for for the page that changes in each case
        // Thus for the border check (index 0, cover) and for next normal pages:
        // start with checking border
        if (page > -2)
        {
            m_bookAnimator.SetTrigger(m_bookAnimatorResetToOpenTrigger);
        }

        if (page > -1)
        {
            m_pageAnimator.SetTrigger(m_pageAnimatorResetToLeftTrigger);
        }

        // Page 0 and up need the first page turned left, while only page 1 and later also need the
        // second page turned.
        if (page > 0)
        {
            m_secondPageAnimator.SetTrigger(m_pageAnimatorResetToLeftTrigger);
        }

        ChangePage(FLIP_FORWARD);
    }

    /// <summary>
    /// Requires all three animators on layer 0 to sit in a resting state past 99% of its normalized
    /// time: the book opened or closed, and each page left or right. Any transition or mid-flip
    /// state returns false, so FlipForward and FlipBack ignore input until motion ends.
    /// </summary>
    bool IsBookAnimationIdle()
    {
        AnimatorStateInfo animStateInfo = m_bookAnimator.GetCurrentAnimatorStateInfo(0);
        bool bookOpenAnimationFinished = animStateInfo.fullPathHash == BOOK_OPENED_HASH && animStateInfo.normalizedTime > .99f;
        bool bookCloseAnimationFinished = animStateInfo.fullPathHash == BOOK_CLOSED_HASH && animStateInfo.normalizedTime > .99f;
        if (false == bookOpenAnimationFinished && false == bookCloseAnimationFinished)
        {
            return false;
        }
           
        animStateInfo = m_pageAnimator.GetCurrentAnimatorStateInfo(0);
        bool pageLeftFinished =  animStateInfo.fullPathHash == PAGE_LEFT_HASH && animStateInfo.normalizedTime > .99f;
        bool pageRightFinished = animStateInfo.fullPathHash == PAGE_RIGHT_HASH && animStateInfo.normalizedTime > .99f;
        if (false == pageLeftFinished && false == pageRightFinished)
        {
            return false;
        }        
        
        animStateInfo = m_secondPageAnimator.GetCurrentAnimatorStateInfo(0);
        pageLeftFinished = animStateInfo.fullPathHash == PAGE_LEFT_HASH && animStateInfo.normalizedTime > .99f;
        pageRightFinished = animStateInfo.fullPathHash == PAGE_RIGHT_HASH && animStateInfo.normalizedTime > .99f;
        if (false == pageLeftFinished && false == pageRightFinished)
        {
            return false;
        }

        return true;
    }

    public Checkpoint GetCheckpointForActivePage()
    {
        // An out-of-range index, including -2 and -1, returns null without logging; only a null
        // list logs an error.
        if (null != m_currentCheckpoints)
        {
            if (ActivePageIndex >= 0 && ActivePageIndex < m_currentCheckpoints.Count)
            {
                return m_currentCheckpoints[ActivePageIndex];
            }
            else
            {
                return null;
            }
        }
        else
        {
            Debug.LogError("Book.cs - GetCheckpointforActivePage(): This should not happen");
            return null;
        }
    }   
    
    void Update()
    {
    }

    public void FlipBack()
    {
        if (false == IsBookAnimationIdle() || !CanFlipPages)
        {
            return;
        }

        // At -1 the book closes and the index returns to -2 without touching textures. At 0 the
        // first page turns back, later pages turn back with the second page animator, and at -2
        // nothing happens.
        if (ActivePageIndex == -1)
        {
            ActivePageIndex--;
            m_bookAnimator.SetTrigger(m_bookAnimatorCloseTrigger);
        }
        else if (ActivePageIndex == 0)
        {
            ChangePage(FLIP_BACKWARD);
            m_pageAnimator.SetTrigger(m_pageAnimatorFlipBackwardTrigger);
        }
        else if (ActivePageIndex > 0)
        {
            ChangePage(FLIP_BACKWARD);
            m_secondPageAnimator.SetTrigger(m_pageAnimatorFlipBackwardTrigger);
        }
        else
            return;
    }

    public void FlipForward()
    {
        if (false == IsBookAnimationIdle() || !CanFlipPages)
        {
            return;
        }

        // From -2 this only opens the book, and from -1 the first page turns to reach 0. Later
        // flips use the second page animator and stop at the last checkpoint, Count - 1.
        if (ActivePageIndex == -2)
        {
            ActivePageIndex++;
            m_bookAnimator.SetTrigger(m_bookAnimatorOpenTrigger);
        }
        else if (ActivePageIndex == -1)
        {
            m_pageAnimator.SetTrigger(m_pageAnimatorFlipForwardTrigger);
            ChangePage(FLIP_FORWARD);
        }
        else if (ActivePageIndex > -1 && ActivePageIndex < (m_currentCheckpoints.Count - 1))
        {
            ChangePage(FLIP_FORWARD);

            m_secondPageAnimator.SetTrigger(m_pageAnimatorFlipForwardTrigger);
        }
        else
            return;
    }

    
    /// <summary>
    /// Increments before swapping textures and decrements after, so in both directions the swap
    /// uses the higher of the two page numbers. With two render textures, going from 1 to 2 gives
    /// the left quads RT[1] and the right quads RT[0]. Going back from 2 uses the same pair, and
    /// page 1 is then drawn into RT[1].
    /// </summary>
    void ChangePage(int change)
    {
        if (change > 0)
        {
            ActivePageIndex++;
        }

        int index;
        // Turning a page forward, changed visible index.
        // Just need to change the rendertextures on pages that are visible
        // In open book, that means the front and back side textures of first and second page
        // page 0, cover, is just one quad and is unaffected
        if (ActivePageIndex > 0)
        {
            // First page
            index = (ActivePageIndex - 1) % m_pageRT.Length;
            m_page0backSide.material.mainTexture = m_pageRT[index];
            m_page1frontSide.material.mainTexture = m_pageRT[index];
        }

        if (ActivePageIndex >= 0)
        {
            // Second page
            index = ActivePageIndex % m_pageRT.Length;
            m_page1backSide.material.mainTexture = m_pageRT[index];
            m_page2frontSide.material.mainTexture = m_pageRT[index];
        }


        if (change < 0)
        {
            ActivePageIndex--;
        }
        UpdatePageTextures(ActivePageIndex);
    }

    void UpdatePageTextures(int pageIndex)
    {
        // Negative page numbers give a negative remainder here. The index is only used inside the
        // range check below, which rejects them.
        int index = pageIndex % m_pageRT.Length;

        // Only need to display the checkpoint image and page text if we are on actual checkpoint pages
        if (ActivePageIndex >= 0 && ActivePageIndex < m_currentCheckpoints.Count)
        {
            // cp is not null here because GetCheckpointForActivePage applies the same bounds
            // check.
            Checkpoint cp = GetCheckpointForActivePage();
            // We use a raw image for the checkpoint screenshot
            m_checkpointImage.texture = cp.m_screenShot;
            // Same with the text.
            m_textImage.texture = cp.m_text;
            // Retargeting the camera makes it draw the two RawImages into the render texture that
            // ChangePage just assigned to this page's quads.
            m_pageRTCamera.targetTexture = m_pageRT[index];
        }
    }


}
