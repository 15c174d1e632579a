/*
 * Runs the dev menu. Each frame, unless DevOptionsInputBlocker reports a block, the debug key
 * opens the root ScrollListPopulator. Nested menus sit on a stack whose top is the only populated
 * list: PushDevMenu and PopDevMenu move between levels, and CloseDevMenu tears everything down.
 * Update also forces a garbage collection every frame while the AutoGarbageCollect bool option is
 * on.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

#pragma warning disable 0649 // variable declared but not used.
#pragma warning disable 0219 // variable declared but not used.
#pragma warning disable 0067 // event never used
#pragma warning disable 0168 // caught exception is never used

/// <summary>
///     Script that exists in the main scene, to allow popping up a Dev Menu with a menu of options.
/// </summary>
public class DevOptionsMenu : MonoBehaviour
{
    [Inject]
    private GalvodorApiGeneral m_galvodorApiGeneral;
    [Inject]
    private PlayerProfile m_playerProfile;
    [Inject]
    private PlayerInventory m_playerInventory;
    [Inject]
    private PurchasableItemData m_purchasableItemData;
    [Inject]
    private GalvodorApiLeaderboard m_galvodorApiLeaderboards;
    [Inject]
    private GalvodorApiAdapter m_galvodorApiAdapter;

    public ScrollListPopulator m_rootMenu;
    /// <summary>
    /// Created in Start, so the open, push and pop methods expect Start to have run; the top entry
    /// is the menu on screen, and lower entries are kept depopulated.
    /// </summary>
    private Stack<ScrollListPopulator> m_menuStack;

    IEnumerator Start()
    {
        m_menuStack = new Stack<ScrollListPopulator>();
        yield break;
    }

    void Update()
    {
        if( !DevOptionsInputBlocker.IsInputBlocked() )
            ProcessInput();
        
        // This runs even while input is blocked, and it does a full collection on every frame the
        // option is set.
        if ( BRIBERO.Singleton<DevOptions>.Instance.GetBoolOption(DevOptions.DevBoolOption.AutoGarbageCollect ) )
            System.GC.Collect();
    }

    void ProcessInput()
    {
        if( BRIBERO.Input.DebugKey && m_rootMenu != null )
        {
            OpenDevMenu();
        }
    }

    public void OpenDevMenu()
    {
        // Pressing the key with only the root showing does nothing; any deeper stack is closed and
        // the root is rebuilt fresh.
        if( m_menuStack.Count > 0 )
        {
            // If we're at this root menu, click to do nothing.
            // Otherwise blow the menus away wholesale.
            if( m_menuStack.Count == 1 && m_menuStack.Peek() == m_rootMenu )
                return;

            CloseDevMenu();
        }

        m_menuStack.Push( m_rootMenu );
        m_rootMenu.PopulateList();
    }

    public void CloseDevMenu()
    {
        // Blow 'em all away.
        if( m_menuStack.Count > 0 )
        {
            // Only the top menu has buttons, because PushDevMenu depopulates the one beneath, so
            // depopulating the popped entry and clearing the rest removes every visible row.
            ScrollListPopulator menu = m_menuStack.Pop();
            menu.DepopulateList();
        }
        
        m_menuStack.Clear();
    }

    public void PushDevMenu( ScrollListPopulator menu )
    {
        // Remove current menu
        if( m_menuStack.Count > 0 )
        {
            m_menuStack.Peek().DepopulateList();
        }
        
        // push this menu & populate;
        menu.PopulateList();
        m_menuStack.Push(menu);
    }

    public void PopDevMenu()
    {
        // Remove current menu
        if( m_menuStack.Count > 0 )
        {
            ScrollListPopulator menu = m_menuStack.Pop();
            menu.DepopulateList();
        }
        
        // Push previous menu, & populate;
        if( m_menuStack.Count > 0 )
        {
            // The menu beneath was depopulated when the popped one was pushed, so it is rebuilt
            // here from its item list.
            ScrollListPopulator menu = m_menuStack.Peek();
            menu.PopulateList();
        }
    }
    
    void DoPause()
    {
        if( Time.timeScale == 0 )
            Time.timeScale = 1;
        else Time.timeScale = 0;
    }

    void DoScreenshot()
    {
        DirectoryInfo dir = new DirectoryInfo( Application.persistentDataPath + "/Screenshots" );
        
        // sometimes, the OS can just throw stuff out.
        if( !dir.Exists )
            dir.Create();
        
        System.DateTime date = System.DateTime.Now;

        string filePath = Application.persistentDataPath + "/Screenshots/Galvodor_" + date.ToString( "yyyyMMdd_HHmmss" ) + ".png";
        // The second argument is Unity's supersize factor, so the PNG is written at twice the
        // screen resolution; the name is timestamped down to the second.
        Application.CaptureScreenshot( filePath , 2 );
    }

    void DoToggleCursor()
    {
        if( Cursor.visible )
            Cursor.visible = false;
        else Cursor.visible = true;
    }
}
