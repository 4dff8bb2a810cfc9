/*
 * Drives the start screen for two save slots. Awake sets up the UI lookup and game state, builds
 * the slot buttons through UpdateMenu and wires a contact button that emails any existing save
 * files. UpdateMenu shows each slot as new or existing depending on whether save1.sav or save2.sav
 * exists. It then hooks click handlers that load the slot or start a new game, plus a confirmed
 * delete. The cloud coroutines push a blocking screen held in block_ and poll a copy operation
 * each frame until it finishes. They then pop that screen and either report an error or rebuild
 * the menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ES2Types;


public class StartMenu : GameScreen
{
	private int currentSave_;

    /// <summary>
    /// Holds the blocking screen pushed by a cloud coroutine; it is cleared after popping so the
    /// same screen is not popped twice.
    /// </summary>
    private GameObject block_;

    void Awake()
    {
        // Runs before any uiManager_ lookup here and in UpdateMenu.
        uiManager_.Init(gameObject);

        Game.Init();
        // The start menu always begins with no game in progress, even when returning here from
        // play.
        Game.HasGameStarted = false;

        uiManager_["Leaderboard"].SetActive( false );

        UpdateMenu();

        uiManager_["ContactUs"].OnClick( delegate() 
        {
            ScreenManager.Current.ShowOKCancelDialog("ConfirmContactUs", delegate
            {
                // A slot's full path under the persistent data folder is attached only when its
                // file exists; a missing slot passes an empty string instead.
                string filename1 = ES2.Exists("save1.sav") ? Application.persistentDataPath + "/save1.sav" : string.Empty; 
                string filename2 = ES2.Exists("save2.sav") ? Application.persistentDataPath + "/save2.sav" : string.Empty; 

                NativeToolkit.SendEmailWithSaveFiles("support@studio.example", "Wizards and Wagons " + Application.version, "Here are my save files.", filename1, filename2, string.Empty, string.Empty );
            });
        });
    }

    private string GetCloudFileName( string fileName )
    {
        // For example, "save1.sav" becomes "cloud_save1.sav".
        return "cloud_" + fileName;
    }
    
	void UpdateMenu()
	{
		// Slots are numbered 1 and 2; for i = 2 the keys are save2.sav, Save2 and Menu2.
		for ( int i = 1; i <= 2; ++i ) 
        {
            // These are declared inside the loop, so each click delegate below captures its own
            // slot's file and IDs rather than the last iteration's values.
            string saveFile = "save" + i + ".sav";
            string saveID = "Save" + i;
            string menu = "Menu" + i;

            bool hasSave = ES2.Exists( saveFile );

            uiManager_[saveID].FindChild( "New" ).SetActive( !hasSave );
            uiManager_[saveID].FindChild( "Existing" ).SetActive( hasSave );

            if ( hasSave )
            {
                // The first value stored in the save file is read as a string and shown as the
                // slot's date, so this relies on the save writing that string first.
                using ( ES2Reader reader = ES2Reader.Create( saveFile ) )
                {
                    string date = reader.Read<string>();

                    uiManager_[saveID].FindChild( "Date" ).SetText( date );
                }
            }
            

            // UpdateMenu can run more than once, so old handlers are cleared to keep a click from
            // firing several load handlers.
            uiManager_[saveID].ClearOnClick();
            uiManager_[saveID].OnClick( delegate()
            {
                Game.CurrentSaveFile = saveFile;
                
                // Existence is checked again at click time instead of reusing hasSave, because a
                // delete can remove the file after the menu was built without rebuilding it.
                if ( ES2.Exists( saveFile ) ) 
                {
                    Game.Load();
                }
                else
                {
                    // A missing file means a fresh game for the chosen slot, which then opens the
                    // Intro level.
                    Game.StartGame();

                    ScreenManager.LoadLevel( "Intro" );
                }
            });

            bool showCloud = true;
            showCloud = false;
            if ( showCloud )
            {
                uiManager_[ "ShowMenu" + i ].SetActive( true );
                uiManager_[ "DeleteSave" + i ].SetActive( false );

                string deleteFileID = "DeleteFile" + i;
                uiManager_[ deleteFileID ].GetComponent<UIButton>().isEnabled = hasSave;

                uiManager_[ deleteFileID ].ClearOnClick();
                uiManager_[ deleteFileID ].OnClick( delegate()
                {
                    ScreenManager.Current.ShowOKCancelDialog("ConfirmDeleteSaveFile", delegate
                    {
                        ES2.Delete( saveFile );
    
                        UpdateMenu();
                    });
                });

                string cloudSaveID = "CloudSave" + i;
                uiManager_[ cloudSaveID ].GetComponent<UIButton>().isEnabled = hasSave;

                uiManager_[ cloudSaveID ].ClearOnClick();
                uiManager_[ cloudSaveID ].OnClick( delegate()
                {
                    ScreenManager.Current.ShowOKCancelDialog("ConfirmCloudSave", delegate
                    {
                        uiManager_[ menu ].SetActive( false );

                        StartCoroutine( SaveCloudFile( saveFile) );

                    });
                });

                string cloudLoadID = "CloudLoad" + i;
                uiManager_[ cloudLoadID ].ClearOnClick();
                uiManager_[ cloudLoadID ].OnClick( delegate()
                {
                    ScreenManager.Current.ShowOKCancelDialog("ConfirmCloudLoad", delegate
                    {
                        uiManager_[ menu ].SetActive( false );

                        StartCoroutine( LoadCloudFile( saveFile) );
                    });
                });

                uiManager_[ "Menu" + i ].SetActive(false);
            }
            else
            {
                string deleteID = "DeleteSave" + i;
                
                uiManager_[ "ShowMenu" + i ].SetActive( false );
                uiManager_[ "Menu" + i ].SetActive(false);
                // The delete button appears only for a slot that has a save.
                uiManager_[ deleteID ].SetActive( hasSave );

                uiManager_[ deleteID ].OnClick( delegate()
                {
                    ScreenManager.Current.ShowOKCancelDialog("ConfirmDeleteSaveFile", delegate
                    {
						ES2.Delete( saveFile );
    
						// After deleting, the slot is switched to its New state in place rather
						// than rebuilding the whole menu.
						uiManager_[deleteID].SetActive( false );

						uiManager_[saveID].FindChild( "New" ).SetActive( true );
			            uiManager_[saveID].FindChild( "Existing" ).SetActive( false );
                    });
                });
            }
        }
	}

    IEnumerator CloudFileExist( string fileName )
    {
        JCloudDocumentOperation operation = JCloudDocument.FileExists( GetCloudFileName( fileName ) );
        
        while ( !operation.finished ) 
        {
            yield return null;
        }
        
        if ( operation.error != null ) 
        {
            switch ( operation.error ) {
                case JCloudDocumentError.PluginError:
                    break;
                case JCloudDocumentError.InvalidArguments:
                    break;
                case JCloudDocumentError.DocumentNotFound:
                    break;
                case JCloudDocumentError.DownloadTimeout:
                    break;
                case JCloudDocumentError.NativeError:
                    break;
            }
        } 
    }

    /// <summary>
    /// Copies a slot from the cloud to local storage behind a blocking screen. On success it
    /// rebuilds the menu so the slot shows its new state; on failure it shows an error dialog.
    /// </summary>
    IEnumerator LoadCloudFile( string fileName )
    {
        block_ = ScreenManager.Current.PushScreen( "GUI/LoadCloudSave", null );
        block_.FindChild( "Title" ).SetText( "Loading from Cloud..." );

        JCloudDocumentOperation operation = JCloudDocument.FileCopyCloudToLocal( fileName, true );

        // Yields one frame at a time until the operation reports completion, keeping the blocking
        // screen up meanwhile.
        while ( !operation.finished ) 
        {
            yield return null;
        }

        // The blocking screen is removed before either outcome is reported.
        if ( block_ != null ) 
        {
            ScreenManager.Current.PopScreen();

            block_ = null;
        }

        
        if ( operation.error != null ) 
        {
            switch ( operation.error ) {
                case JCloudDocumentError.PluginError:
                    break;
                case JCloudDocumentError.InvalidArguments:
                    break;
                case JCloudDocumentError.DocumentNotFound:
                    break;
                case JCloudDocumentError.DownloadTimeout:
                    break;
                case JCloudDocumentError.NativeError:
                    break;
            }

            ScreenManager.Current.ShowOKDialog( "Load Error", "Error downloading file from ICloud!", null );
        }
        else 
        {
            UpdateMenu();
        }
        
    }

    /// <summary>
    /// Same pattern as LoadCloudFile in the other direction; on success the menu is left unchanged
    /// because the local files do not change.
    /// </summary>
    IEnumerator SaveCloudFile( string fileName )
    {

        block_ = ScreenManager.Current.PushScreen( "GUI/LoadCloudSave", null );
        block_.FindChild( "Title" ).SetText( "Saving to Cloud..." );

        JCloudDocumentOperation operation = JCloudDocument.FileCopyLocalToCloud( fileName, true );

        while ( !operation.finished ) 
        {
            yield return null;
        }

        if ( block_ != null ) 
        {
            ScreenManager.Current.PopScreen();

            block_ = null;
        }

        if ( operation.error != null ) 
        {
            switch ( operation.error ) {
                case JCloudDocumentError.PluginError:
                    break;
                case JCloudDocumentError.InvalidArguments:
                    break;
                case JCloudDocumentError.DocumentNotFound:
                    break;
                case JCloudDocumentError.DownloadTimeout:
                    break;
                case JCloudDocumentError.NativeError:
                    break;
            }

            ScreenManager.Current.ShowOKDialog( "Save Error", "Error saving file to ICloud!", null );
        }  
    }
}
