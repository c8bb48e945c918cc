/*
 * Drives a two-leaf page-flip book from number-key input, showing one checkpoint's screenshot and
 * text per page. A camera renders UI images of a checkpoint into one of the render textures in
 * m_pageRT, and the four page-side renderers each show one half of such a texture.
 * HandleBookInteraction is a per-frame coroutine that turns a key press into an animator trigger,
 * waits on animator states until the open, close or flip finishes, then moves m_curPage and calls
 * FlipTex to retarget the page textures. OpenBookOnPage stops it and runs SetBookToPage, which
 * resets the animators and starts it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BookJohi : MonoBehaviour {

	#region Member variables
	// book and page animators
	public Animator m_bookAnimator = null;
	public Animator m_pageAnimatorA = null;
	public Animator m_pageAnimatorB = null;

	/// <summary>
	/// Incremented when SetBookToPage or HandleBookInteraction starts and decremented when
	/// SetBookToPage completes; OpenBookOnPage sets it back to 0 because the coroutines it stops
	/// never reach their decrement.
	/// </summary>
	public int m_numCoroutinesRunning = 0;

	// camera used to render pages
	public Camera m_pageRTCamera = null;

	/// <summary>
	/// Index 1 is read in Start, so at least two textures are needed; page indices map onto them
	/// modulo the array length, e.g. with two textures page 3 uses m_pageRT[1].
	/// </summary>
	public RenderTexture[] m_pageRT = null;

	public RawImage m_checkpointImage = null;
	public RawImage m_textImage = null;

	//swipe variables
	private bool prevHatLeft = false;
	private bool prevHatRight = false;

	/// <summary>
	/// Faces of the leaves; each shows one half of a render texture (see Start), so a texture's
	/// left half lies on one leaf's back and its right half on the next leaf's front.
	/// </summary>
	public Renderer m_page0backSide = null;
	public Renderer m_page1frontSide = null;
	public Renderer m_page1backSide = null;
	public Renderer m_page2frontSide = null;

	//states
    private readonly int ANI_CLOSED = Animator.StringToHash("Base Layer.Closed");
    /// <summary>
    /// State hashes are compared with AnimatorStateInfo.fullPathHash, while the trigger hashes
    /// below are passed to SetTrigger; all are used on layer 0.
    /// </summary>
    private readonly int ANI_OPENING = Animator.StringToHash("Base Layer.Opening");
    private readonly int ANI_CLOSING = Animator.StringToHash("Base Layer.Closing");
    private readonly int ANITRIGGER_OPEN_BOOK = Animator.StringToHash("OpenBook");
    private readonly int ANITRIGGER_CLOSE_BOOK = Animator.StringToHash("CloseBook");
  
    private readonly int ANITRIGGER_RESET_OPEN_BOOK = Animator.StringToHash("ResetToOpen");
    private readonly int ANITRIGGER_RESET_CLOSE_BOOK = Animator.StringToHash("ResetToClose");

    private readonly int ANI_RIGHT = Animator.StringToHash("Base Layer.Right");
    private readonly int ANI_FLIP_TO_LEFT = Animator.StringToHash("Base Layer.FlipToLeft");
    private readonly int ANI_FLIP_TO_RIGHT = Animator.StringToHash("Base Layer.FlipToRight");

    private readonly int ANITRIGGER_FLIP_TO_THE_LEFT = Animator.StringToHash("FlipToTheLeft");
    private readonly int ANITRIGGER_FLIP_TO_THE_RIGHT = Animator.StringToHash("FlipToTheRight");
    private readonly int ANITRIGGER_RESET_TO_LEFT = Animator.StringToHash("ResetToLeft");
    private readonly int ANITRIGGER_RESET_TO_RIGHT = Animator.StringToHash("ResetToRight");
    private readonly int ANITRIGGER_HARD_RESET_TO_LEFT = Animator.StringToHash("HardResetLeft");
    private readonly int ANITRIGGER_HARD_RESET_TO_RIGHT = Animator.StringToHash("HardResetRight");

    /// <summary>
    /// -2 means the book is closed, -1 open with no leaf turned, and 0 or more the checkpoint page
    /// shown; forward steps add 1, backward steps subtract 1.
    /// </summary>
    private int m_curPage = -2;

    public int ActivePageIndex {
        get{return m_curPage;}
        private set{m_curPage = value;}
    }
	#endregion

	#region Unity events

    
    private enum BookNaviInstruction
	{
		None,
		Forward,
		Backward
	}

    /// <summary>
    /// Uses GetKeyDown, so a key counts only on the frame it goes down: "1" goes back, "2" forward,
    /// and "3", like any other key, gives None. Presses made while HandleBookInteraction waits on
    /// an animation are never read.
    /// </summary>
    private BookNaviInstruction GetNaviInstruction()
    {
        if( Input.GetKeyDown("1") )
        {
            return BookNaviInstruction.Backward;
        }
        else if( Input.GetKeyDown("2") )
        {
            return BookNaviInstruction.Forward;
        }
        else if( Input.GetKeyDown("3"))
        {
        }                       
       
        return BookNaviInstruction.None;
    }

	public void OpenBookOnPage( int page )
	{
        // Stops every coroutine on this component, including the running HandleBookInteraction, so
        // only the one SetBookToPage restarts reads input afterwards.
        StopAllCoroutines();
        m_numCoroutinesRunning = 0;
        StartCoroutine( SetBookToPage( page ) );
	}

    public void InstantCloseBook()
    {
      
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine( HandleBookInteraction() );
        // Both sides of the first spread share m_pageRT[0]: scale 0.5 with offset 0 maps its left
        // half onto page 0's back, offset 0.5 its right half onto page 1's front.
        m_page0backSide.material.mainTexture = m_pageRT[0];
        m_page0backSide.material.mainTextureScale = new Vector2( 0.5f, 1 );
        m_page0backSide.material.mainTextureOffset = new Vector2( 0, 0 );

        m_page1frontSide.material.mainTexture = m_pageRT[0];
        m_page1frontSide.material.mainTextureScale = new Vector2( 0.5f, 1 );
        m_page1frontSide.material.mainTextureOffset = new Vector2( 0.5f, 0 );
        // Points the page camera at m_pageRT[0] with checkpoint 0's images.
        UpdatePageTextures(0);

       
        // The second spread uses m_pageRT[1] in the same way.
        m_page1backSide.material.mainTexture = m_pageRT[1];
        m_page1backSide.material.mainTextureScale = new Vector2( 0.5f, 1 );
        m_page1backSide.material.mainTextureOffset = new Vector2( 0, 0 );

        m_page2frontSide.material.mainTexture = m_pageRT[1];
        m_page2frontSide.material.mainTextureScale = new Vector2( 0.5f, 1 );
        m_page2frontSide.material.mainTextureOffset = new Vector2( 0.5f, 0 );
    } 

    /// <summary>
    /// Puts checkpoint pageIndex's screenshot and text into the UI images and retargets the page
    /// camera to m_pageRT[pageIndex % length]. Out-of-range indices change nothing, which also
    /// keeps the negative remainder C# gives for a negative pageIndex from being used.
    /// </summary>
    void UpdatePageTextures(int pageIndex)
    {
        int pageOffset = (pageIndex)%m_pageRT.Length;

        if( pageIndex >= 0 && pageIndex < CheckpointManager.Instance.m_checkpoints.Length )
        {
           
            m_checkpointImage.texture = CheckpointManager.Instance.m_checkpoints[pageIndex].m_screenShot;
            m_textImage.texture = CheckpointManager.Instance.m_checkpoints[pageIndex].m_text;
            m_pageRTCamera.targetTexture = m_pageRT[pageOffset];
        }

        
    }
    /// <summary>
    /// Reassigns which render texture each page side shows around a flip; with dir &gt; 0 it runs
    /// before m_curPage is incremented, with dir &lt; 0 after it is decremented, so both cases
    /// prepare the page being reached. Only mainTexture changes; the half-texture scale and offset
    /// from Start stay.
    /// </summary>
    void FlipTex(int dir)
    {
        {
            int index = 0;
            if (dir > 0)
            {
                // Example with two textures and at least two checkpoints: from m_curPage 0, index
                // 1 puts m_pageRT[0] on page 0 back and page 1 front, m_pageRT[1] on page 1 back
                // and page 2 front, and retargets the camera to m_pageRT[1] for checkpoint 1.
                index = m_curPage + dir;

       
                // Each assignment is skipped when the checkpoint count does not exceed the page
                // index, so past the last checkpoint those sides keep their current texture.
                if ( index > 0)
                {
                    int indexOffset = (index - 1) % m_pageRT.Length;
                    if ( CheckpointManager.Instance.m_checkpoints.Length  > (index - 1)) 
                        m_page0backSide.material.mainTexture = m_pageRT[indexOffset];

                    if (CheckpointManager.Instance.m_checkpoints.Length > (index - 1))
                        m_page1frontSide.material.mainTexture = m_pageRT[indexOffset];
                }

                if ( index >= 0 )
                {
                    int indexOffset = (index) % m_pageRT.Length;
                    if (CheckpointManager.Instance.m_checkpoints.Length > (index))
                        m_page1backSide.material.mainTexture = m_pageRT[indexOffset];

                    if (CheckpointManager.Instance.m_checkpoints.Length > (index))
                        m_page2frontSide.material.mainTexture = m_pageRT[indexOffset];
                }

                UpdatePageTextures(index);
            }

            if (dir < 0)
            {
                // Reaching -1 or -2 leaves textures untouched; at 0 or more, page 0 back and page
                // 1 front get the previous page's texture (skipped when that is -1), page 1 back
                // and page 2 front get m_curPage's, which UpdatePageTextures then refills.
                if (m_curPage >= 0)
                {
                    index = m_curPage + dir; 
                    int indexOffset = (index) % m_pageRT.Length;
                    if (index >= 0)
                        m_page0backSide.material.mainTexture = m_pageRT[indexOffset];
                    if (index >= 0)
                        m_page1frontSide.material.mainTexture = m_pageRT[indexOffset];

                    if (m_curPage >= 0)
                    {
                        indexOffset = (m_curPage) % m_pageRT.Length;
                        m_page1backSide.material.mainTexture = m_pageRT[indexOffset];
                        m_page2frontSide.material.mainTexture = m_pageRT[indexOffset];
                    }

                    UpdatePageTextures(m_curPage);
                }
            }
        }
    }

    /// <summary>
    /// Retargets the camera to the current page and puts its texture, m_pageRT[ActivePageIndex %
    /// length], on page 0 back and page 1 front; the change argument is only logged. Nothing
    /// happens while ActivePageIndex is below 0.
    /// </summary>
    void ChangePage( int change )
	{
        Debug.Log("ChangePage " + change);
        int index = ActivePageIndex + 1;
        if ( index > 0 )
        {
            Debug.Log("UpdatePageTextures ");
            UpdatePageTextures(ActivePageIndex);
            int pageOffset = (index-1) % m_pageRT.Length;
            if (CheckpointManager.Instance.m_checkpoints.Length > (index - 1))
                m_page0backSide.material.mainTexture = m_pageRT[pageOffset];

            if (CheckpointManager.Instance.m_checkpoints.Length > (index - 1))
                m_page1frontSide.material.mainTexture = m_pageRT[pageOffset];
        }
    }
        
	/// <summary>
	/// Jumps to page without animating flips: the book is reset to open, then animator A and then B
	/// are hard-reset to the flipped-left pose, each awaited in turn, before input handling
	/// restarts. Page textures are not retargeted here.
	/// </summary>
	IEnumerator SetBookToPage( int page )
	{
        m_numCoroutinesRunning++;

        // Set before any waiting, so ActivePageIndex already reports the target page while the
        // resets play.
        m_curPage = page;

        AnimatorStateInfo bookCurState = m_bookAnimator.GetCurrentAnimatorStateInfo( 0 );
        AnimatorStateInfo bookNextState = m_bookAnimator.GetNextAnimatorStateInfo( 0 );

        m_bookAnimator.SetTrigger( ANITRIGGER_RESET_OPEN_BOOK );

		// wait until book has been opened
        do
        {
            yield return null;

            // Waiting ends only when the current state is not Closed, no transition into Opening
            // is pending, and Opening, if current, has reached normalizedTime 1.
            bookCurState = m_bookAnimator.GetCurrentAnimatorStateInfo( 0 );
            bookNextState = m_bookAnimator.GetNextAnimatorStateInfo( 0 );
		} while( ANI_CLOSED == bookCurState.fullPathHash || ANI_OPENING == bookNextState.fullPathHash || ( ANI_OPENING == bookCurState.fullPathHash && bookCurState.normalizedTime < 1.0f ) );
	
        // Each page reset is awaited until FlipToLeft is current and has played essentially to its
        // end.
        m_pageAnimatorA.SetTrigger( ANITRIGGER_HARD_RESET_TO_LEFT );
		
		// wait until pages are reset
		AnimatorStateInfo curState;
        do
        {
            yield return null;

            curState = m_pageAnimatorA.GetCurrentAnimatorStateInfo( 0 );
		} while( ANI_FLIP_TO_LEFT != curState.fullPathHash || curState.normalizedTime < 0.999999f );

		m_pageAnimatorB.SetTrigger( ANITRIGGER_HARD_RESET_TO_LEFT );
		
		// wait until pages are reset
        do
        {
            yield return null;

            curState = m_pageAnimatorB.GetCurrentAnimatorStateInfo( 0 );

        } while( ANI_FLIP_TO_LEFT != curState.fullPathHash || curState.normalizedTime < 0.999999f );

		// start handling interaction
		StartCoroutine( HandleBookInteraction() );
		
        // Reached only after all three waits; a stop by OpenBookOnPage skips it.
        m_numCoroutinesRunning--;

	}
	
	#endregion
	
	#region Gesture handling

    /// <summary>
    /// Handles at most one instruction per pass and yields a frame after each; while an open, close
    /// or flip is awaited no input is read, so steps never overlap.
    /// </summary>
    IEnumerator HandleBookInteraction()
    {
        m_numCoroutinesRunning++;

        AnimatorStateInfo bookCurState = m_bookAnimator.GetCurrentAnimatorStateInfo( 0 );
        AnimatorStateInfo bookNextState = m_bookAnimator.GetNextAnimatorStateInfo( 0 );
               // Read once before the loop and again at the end of each pass after yielding a
               // frame.
               BookJohi.BookNaviInstruction naviInstruction = GetNaviInstruction ();
       

        while( true )
        {
             if(naviInstruction == BookNaviInstruction.Forward )
            {
                Debug.Log("FORWARD INSTUCTION");
                //open book
                if ( -2 == m_curPage )
                {
                    Debug.Log("OPEN BOOK");
                    // Opening uses no page animator; afterwards both leaves are expected to rest
                    // in Right.
                    m_bookAnimator.SetTrigger( ANITRIGGER_OPEN_BOOK );
                    

                    // wait until book has been opened
                    do
                    {
                        yield return null;

                        bookCurState = m_bookAnimator.GetCurrentAnimatorStateInfo( 0 );
                        bookNextState = m_bookAnimator.GetNextAnimatorStateInfo( 0 );
                    } while( ANI_CLOSED == bookCurState.fullPathHash || ANI_OPENING == bookNextState.fullPathHash || ( ANI_OPENING == bookCurState.fullPathHash && bookCurState.normalizedTime < 1.0f ) );

                     AnimatorStateInfo pageACurState = m_pageAnimatorA.GetCurrentAnimatorStateInfo( 0 );
                     AnimatorStateInfo pageANextState = m_pageAnimatorA.GetNextAnimatorStateInfo( 0 );
                     AnimatorStateInfo pageBCurState = m_pageAnimatorB.GetCurrentAnimatorStateInfo( 0 );
                     AnimatorStateInfo pageBNextState = m_pageAnimatorB.GetNextAnimatorStateInfo( 0 );	
                    
                     // && binds tighter than ||, so this logs when either page animator is neither
                     // in Right nor in a transition (a next-state hash of 0 means none).
                     if ( ANI_RIGHT != pageACurState.fullPathHash && 0 == pageANextState.fullPathHash ||
                     ANI_RIGHT != pageBCurState.fullPathHash && 0 == pageBNextState.fullPathHash )
                    {
                        Debug.LogError( "Invalid state in BookJohi::Start, pages not in 'Right' state." );
                    }
                }
                //flip pages
                else
                {
                    Debug.Log("FLIP PAGE "+ m_curPage);
                    // Called before m_curPage is incremented so the next page's textures are in
                    // place before the leaf turns.
                    FlipTex(1);

                // Animator A turns only the first leaf, from -1 to 0; every later page reuses
                // animator B.
                Animator animatorToUse = ( -1 == m_curPage) ? m_pageAnimatorA : m_pageAnimatorB;
                AnimatorStateInfo curState;

                // reset pageanimator right
                if( m_curPage > 0 )
                {
                    // if animator B not in right state, reset
                    if( m_pageAnimatorB.GetCurrentAnimatorStateInfo( 0 ).fullPathHash != ANI_RIGHT )
                    {
                        // B keeps its left pose after turning, so from page 1 on it is reset to
                        // Right before turning again; at page 0 it has not turned yet.
                        Debug.Log("RESET PAGE "+ m_curPage);
                        m_pageAnimatorB.SetTrigger( ANITRIGGER_RESET_TO_RIGHT );
                        
                        // wait until pages are reset
                        do
                        {
                            yield return null;
                            
                            curState =  m_pageAnimatorB.GetCurrentAnimatorStateInfo( 0 );
                           
                        } while( ANI_RIGHT != curState.fullPathHash );
                    }
                }

                animatorToUse.SetTrigger( ANITRIGGER_FLIP_TO_THE_LEFT );

                // wait until pageflip is done
                do
                {
                    yield return null;

                    curState = animatorToUse.GetCurrentAnimatorStateInfo( 0 );
                    
                } while( ANI_FLIP_TO_LEFT != curState.fullPathHash || curState.normalizedTime < 0.999999f );
                }
                // Runs after both the open and the flip branch: opening turns -2 into -1,
                // otherwise the page advances by one.
                m_curPage++;
            }

            
            else if(  naviInstruction == BookNaviInstruction.Backward && m_curPage > -2 )
            {
                // At -1 no leaf is turned, so going back closes the book; Backward at -2 is
                // excluded by the condition above.
                if ( -1 == m_curPage)
                {
                    m_bookAnimator.SetTrigger( ANITRIGGER_CLOSE_BOOK );

                    // wait until book has been closed
                    do
                    {
                        yield return null;

                        // Waits while Closing is current or pending, or Closed is pending; it ends
                        // once the book rests in Closed.
                        bookCurState = m_bookAnimator.GetCurrentAnimatorStateInfo( 0 );
                        bookNextState = m_bookAnimator.GetNextAnimatorStateInfo( 0 );

                    } while( ANI_CLOSING == bookNextState.fullPathHash || ANI_CLOSING == bookCurState.fullPathHash || ANI_CLOSED == bookNextState.fullPathHash );
                    
                    Debug.LogWarning( "C" );
                }
                else
                {
                    // Mirror of the forward case: at page 0 animator A's leaf turns back, above it
                    // animator B's.
                    Animator animatorToUse = (0 == m_curPage) ? m_pageAnimatorA : m_pageAnimatorB;
                    AnimatorStateInfo curState;

                    if( m_curPage > 1 )
                    {
                        // Above page 1, B may rest in Right after an earlier backward turn, so it
                        // is put into the left pose before turning right.
                        m_pageAnimatorB.SetTrigger( ANITRIGGER_RESET_TO_LEFT );

                        // wait until pages are reset
                        do
                        {
                            Debug.LogError("ANITRIGGER_RESET_TO_LEFT");
                            yield return null;
                            
                            curState = m_pageAnimatorB.GetCurrentAnimatorStateInfo( 0 );
                            
                        } while( ANI_FLIP_TO_LEFT != curState.fullPathHash || curState.normalizedTime < 0.999999f );

                        Debug.LogWarning( "D" );
                    }

                    animatorToUse.SetTrigger( ANITRIGGER_FLIP_TO_THE_RIGHT );
                    
                    // wait until pageflip is done
                    do
                    {
                        Debug.LogError("___________ANITRIGGER_FLIP_TO_THE_RIGHT");
                        yield return null;

                        // This wait ends as soon as Right is current, without the normalizedTime
                        // check the forward waits use.
                        curState = animatorToUse.GetCurrentAnimatorStateInfo( 0 );

                    } while( ANI_RIGHT != curState.fullPathHash);
                }
                // Decremented before FlipTex(-1), which works from the page now reached; closing
                // turns -1 into -2.
                m_curPage--;
                FlipTex(-1);
            }
                
            // Yields every pass so the loop advances at most once per frame.
            yield return null;
            naviInstruction = GetNaviInstruction (); 

           
        }
    }
	#endregion
	
}
