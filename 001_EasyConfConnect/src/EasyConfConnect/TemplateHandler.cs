/*
 * Keeps one process-wide set of display layouts keyed by TemplateID, decides which one is active,
 * and draws it through a SynopticCanvas. Layouts come from an encrypted cache file in the host
 * room's folder, from the server's SystemUIdetails and from the landing pages passed in.
 * TryAddTemplate stores most of them and records role IDs (start, voting start, spectate and end,
 * waiting room, technician), with separate portrait IDs, from each layout's properties text.
 * ChangeTemplate maps a requested ID to its counterpart for the current Orientation and rebuilds
 * the canvas in LoadActiveTemplate. Events, a minute timer and voting calls only set a flag that a
 * background thread polls every 100 ms before refreshing the canvas, while a recursive
 * reader-writer lock guards the layout dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NameSpaceSynopticEditor;

namespace EasyConfConnect
{
    /// <summary>
    /// The constructor is private and reached only through Instance, so its work runs once per
    /// process on first access: it starts the refresh thread, points the image cache at the
    /// LandingPage folder and loads the cached layouts.
    /// </summary>
    internal class TemplateHandler
    {
        /// <summary>
        /// Selects between the landscape role IDs and their _portrait counterparts; Portriat is the
        /// member every comparison in this class uses.
        /// </summary>
        public enum TemplateOrientation
        {
            Landscape,
            Portriat
        }

        /// <summary>
        /// Lock object used only to create the singleton lazily.
        /// </summary>
        static object instanceLocker = new object();        

        static TemplateHandler _instance;
        internal static TemplateHandler Instance
        {
            get
            {
                // The null check and the creation happen under one lock, so two threads reading
                // Instance at the same time get one handler and start one refresh thread.
                lock (instanceLocker)
                {
                    if (_instance == null)
                    {
                        _instance = new TemplateHandler();
                    }
                }
                return _instance;
            }
        }        

        /// <summary>
        /// Backing field for Orientation; it is internal, so a direct write skips the template
        /// switch the setter performs.
        /// </summary>
        internal TemplateOrientation _orientation = TemplateOrientation.Landscape;
        internal TemplateOrientation Orientation 
        { 
            get=>_orientation; 
            set
            {
                // The setter does nothing while no portrait role template is known, so the field
                // keeps its current value (Landscape at start).
                if (!HasPortraitTemplates) return;
                if (value != _orientation)
                {
                    _orientation = value;
                    // With no active template the new orientation is only recorded; the next
                    // ChangeTemplate call applies it through FindEquivalant.
                    if (_templateIdCurrentActiveTemplate == -1)return;                     
                    // Example: start layout ID 5 with portrait ID 9; switching to Landscape while
                    // 9 is active sets tmpGoto to 5. Only the four start and voting role pairs are
                    // matched here.
                    long tmpGoto = -1;
                    if (Orientation == TemplateOrientation.Landscape)
                    {
                        if (_templateIdCurrentActiveTemplate == _templateIdStartTemplate || _templateIdCurrentActiveTemplate == _templateIdStartTemplate_portrait) tmpGoto = _templateIdStartTemplate;
                        if (_templateIdCurrentActiveTemplate == _templateIdVotingStart || _templateIdCurrentActiveTemplate == _templateIdVotingStart_portrait) tmpGoto = _templateIdVotingStart;
                        if (_templateIdCurrentActiveTemplate == _templateIdVotingSpectate || _templateIdCurrentActiveTemplate == _templateIdVotingSpectate_portrait) tmpGoto = _templateIdVotingSpectate;
                        if (_templateIdCurrentActiveTemplate == _templateIdVotingEnd || _templateIdCurrentActiveTemplate == _templateIdVotingEnd_portrait) tmpGoto = _templateIdVotingEnd;
                    }
                    else 
                    {
                        if (_templateIdCurrentActiveTemplate == _templateIdStartTemplate || _templateIdCurrentActiveTemplate == _templateIdStartTemplate_portrait) tmpGoto = _templateIdStartTemplate_portrait;
                        if (_templateIdCurrentActiveTemplate == _templateIdVotingStart || _templateIdCurrentActiveTemplate == _templateIdVotingStart_portrait) tmpGoto = _templateIdVotingStart_portrait;
                        if (_templateIdCurrentActiveTemplate == _templateIdVotingSpectate || _templateIdCurrentActiveTemplate == _templateIdVotingSpectate_portrait) tmpGoto = _templateIdVotingSpectate_portrait;
                        if (_templateIdCurrentActiveTemplate == _templateIdVotingEnd || _templateIdCurrentActiveTemplate == _templateIdVotingEnd_portrait) tmpGoto = _templateIdVotingEnd_portrait;
                    }
                    // An active layout outside the four role pairs, such as the waiting room or a
                    // landing page, keeps tmpGoto at -1, so the displayed layout stays as it is.
                    // The same happens in portrait when the matching portrait ID is -1.
                    if (tmpGoto == -1) return;
                    // ChangeTemplate runs FindEquivalant again with the new Orientation, which
                    // returns the same ID, and then rebuilds the canvas for it.
                    ChangeTemplate(tmpGoto);
                }
            }            
        }

        internal bool HasPortraitTemplates
        {
            get
            {
                // True once TryAddTemplate has recorded at least one portrait role ID; these
                // fields start at -1 and nothing in this class sets them back to -1.
                if (_templateIdStartTemplate_portrait != -1 || _templateIdVotingStart_portrait != -1 || _templateIdVotingSpectate_portrait != -1 || _templateIdVotingEnd_portrait != -1) return true;
                return false;
            }
        }

        /// <summary>
        /// The canvas being shown; LoadActiveTemplate replaces and disposes it, and the refresh
        /// thread and the input methods read it.
        /// </summary>
        internal SynopticCanvas ActiveTemplate { get; set; } = null;

        /// <summary>
        /// Size the layout is drawn at; it starts at 1920x1080 and changes only in
        /// RecalculateRenderSize.
        /// </summary>
        internal Size RenderSize { get; private set; } = new Size(1920, 1080);
        /// <summary>
        /// Raised only when RecalculateRenderSize yields a size different from the previous one.
        /// LoadActiveTemplate removes the outgoing canvas's Resize handler from it.
        /// </summary>
        internal event Action<Size> RenderSizeChanged;
        /// <summary>
        /// Raised with the two bitmaps the active canvas reports after rendering, passed on
        /// unchanged.
        /// </summary>
        internal event Action<Bitmap, Bitmap> ScreenUpdated;

        /// <summary>
        /// Last screen size given to SetRenderSize; it sets the target aspect ratio when the layout
        /// may grow.
        /// </summary>
        private Size screenSize = new Size(1920, 1080);

        /// <summary>
        /// ID of the layout to show, -1 when none; set by ChangeTemplate and by TryAddTemplate for
        /// the first landscape start layout.
        /// </summary>
        private long _templateIdCurrentActiveTemplate = -1;

        /// <summary>
        /// Name of the cache file kept inside the host room folder from
        /// GetTemplatesDirectoryForCurrentMeetingHost.
        /// </summary>
        private readonly string _templatesFileName = "templatecache.templates";

        /// <summary>
        /// Role IDs filled by TryAddTemplate from properties text; -1 means no layout with that
        /// role has been seen. For each role the layout added last wins.
        /// </summary>
        private long _templateIdStartTemplate = -1;
        private long _templateIdWaitingRoomTemplate = -1;
        private long _templateIdTechnicianTemplate = -1;
        private long _templateIdVotingStart = -1;
        private long _templateIdVotingSpectate = -1;
        private long _templateIdVotingEnd = -1;

        /// <summary>
        /// Portrait counterparts of the four start and voting roles; waiting room and technician
        /// have no portrait slot.
        /// </summary>
        private long _templateIdStartTemplate_portrait = -1;
        private long _templateIdVotingStart_portrait = -1;
        private long _templateIdVotingSpectate_portrait = -1;
        private long _templateIdVotingEnd_portrait = -1;


        /// <summary>
        /// Set by InitializeLandingPage. The landscape one is never replaced in TryAddTemplate and
        /// is kept and re-added when LoadKnownTemplates rebuilds the dictionary.
        /// </summary>
        ClassTemplateLayout _landingPage = null;
        ClassTemplateLayout _landingPage_portrait = null;

        /// <summary>
        /// Every known layout by TemplateID; adding and replacing happen under the write lock,
        /// lookups for switching under the read lock.
        /// </summary>
        private Dictionary<long, ClassTemplateLayout> templates = new Dictionary<long, ClassTemplateLayout>();
        /// <summary>
        /// Recursion is needed because ChangeTemplate holds the read lock while calling
        /// LoadActiveTemplate, which enters it again.
        /// </summary>
        private ReaderWriterLockSlim templatesReadWriteLockerSlim = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// One painter and one input listener are reused by every canvas that LoadActiveTemplate
        /// creates.
        /// </summary>
        private MeetingIconRenderer objectPainter = new MeetingIconRenderer();
        private IconDropHandler mouseEventListener = new IconDropHandler();

        /// <summary>
        /// Index of the vote chosen by this client, -1 for none; set by ChangeToVotingStartTemplate
        /// and CastVote.
        /// </summary>
        internal int CastedVoteIndex { get; set; } = -1;

        /// <summary>
        /// The order matters: the cache directory is set before LoadKnownTemplates, and at this
        /// point _landingPage is still null, so only cached layouts are loaded.
        /// </summary>
        private TemplateHandler()
        {
            InitializeScreenUpdateThread();
            AppUtilities.cacheDirectory = Path.Combine(EasyConfConnectLibV2.Net.Models.GlobalObjects.ApplicationRootPath, "LandingPage");
            LoadKnownTemplates();
        }



        Thread screenUpdateThread = null;
        private bool _updateScreen = false;
        private readonly int minMillisecondsBetweenScreenUpdates = 100;

        /// <summary>
        /// Starts the refresh loop; safe to call again because of the null check.
        /// </summary>
        private void InitializeScreenUpdateThread()
        {
            if (screenUpdateThread != null) return;
            // A thread created this way is not a background thread, so the loop ends only through
            // the ForceClosing check or an exception.
            screenUpdateThread = new Thread(screenUpdateThreader);
            screenUpdateThread.Start();
        }

        private void screenUpdateThreader()
        {
            try
            {
                Console.WriteLine("Start screen update thread ....");
                while (true)
                {
                    // Checked once per pass, so a shutdown request is seen within about 100 ms
                    // plus the time of one Refresh.
                    if (EasyConfConnectLibV2.Net.Models.GlobalObjects.ForceClosing)
                    {
                        break;
                    }

                    DateTime batchStart = DateTime.Now;
                    try
                    {
                        // The flag merges requests: any number of UpdateScreen calls between two
                        // passes lead to one Refresh.
                        if (_updateScreen && ActiveTemplate!=null)
                        {
                            // The flag is cleared before Refresh, so a request that arrives while
                            // drawing sets it again and is drawn on the next pass.
                            _updateScreen = false;
                            ActiveTemplate.Refresh();
                            // Example: a Refresh that takes 30 ms leaves 70 ms of sleep, holding
                            // refreshes to about ten per second; a Refresh over 100 ms gives a
                            // negative value and no sleep.
                            int sleepAmt = minMillisecondsBetweenScreenUpdates - (int)(DateTime.Now - batchStart).TotalMilliseconds;
                            if (sleepAmt > 0)
                            {
                                Thread.Sleep(sleepAmt);
                            }
                        }
                        else
                        {
                            // Idle poll when nothing was requested or no canvas exists.
                            Thread.Sleep(minMillisecondsBetweenScreenUpdates);
                        }
                    }
                    catch
                    {
                        // An exception from Refresh is swallowed and the loop goes on; since the
                        // flag was already cleared, the failed frame is redrawn only after the
                        // next request.
                        Thread.Sleep(minMillisecondsBetweenScreenUpdates);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only if something outside the inner try throws, which ends the loop for
                // good.
                Console.WriteLine("Screen update thread ran into a critical exception, stopped .... {0}", ex.Message);
            }
        }

        /// <summary>
        /// Stores the current screen size and recomputes the render size from it and the active
        /// layout.
        /// </summary>
        internal void SetRenderSize(Size currentScreenSize)
        {
            screenSize = currentScreenSize;            
            RecalculateRenderSize();
        }

        /// <summary>
        /// Without growing, the render size equals the layout size and the window is held to its
        /// aspect ratio. With growing, the layout keeps its size on one axis and is stretched on
        /// the other to match the screen's aspect ratio.
        /// </summary>
        internal void RecalculateRenderSize()
        {
            Size templateSize = GetTemplateSize();
            bool allowGrow = GetTemplateAllowGrow();
            Size newRenderSize;
            if (!allowGrow)
            {
                newRenderSize = templateSize;
                FormEasyConfConnect.main.mainDisplayView.SetWindowAspectRatio(templateSize.Width, templateSize.Height);
            }
            else
            {
                // Example: layout 1920x1080 (1.78) on a 1280x1024 screen (1.25) is wider, so the
                // height becomes 1920*1024/1280 = 1536 and the result is 1920x1536. On a 2560x1080
                // screen the width becomes 1080*2560/1080 = 2560.
                if ((float)templateSize.Width / (float)templateSize.Height > (float)screenSize.Width / (float)screenSize.Height)
                {
                    // Multiplying before dividing keeps the integer result exact to the pixel; the
                    // height is capped at 2560.
                    int newHeight = (templateSize.Width * screenSize.Height / screenSize.Width);
                    newHeight = Math.Min(newHeight, 2560);
                    newRenderSize = new Size(templateSize.Width, newHeight);
                }
                else
                {
                    int newWidth = (templateSize.Height * screenSize.Width / screenSize.Height);
                    // The grown width is capped at 3500.
                    newWidth = Math.Min(3500, newWidth);
                    newRenderSize = new Size(newWidth, templateSize.Height);
                }
            }

            // Compared before assigning, so RenderSizeChanged fires only when a dimension actually
            // changed.
            bool triggerResize = RenderSize.Width != newRenderSize.Width || RenderSize.Height != newRenderSize.Height;
            RenderSize = newRenderSize;
            if (triggerResize)
            {
                RenderSizeChanged?.Invoke(RenderSize);
            }
        }

        /// <summary>
        /// Without a canvas the layout is treated as fixed size.
        /// </summary>
        internal bool GetTemplateAllowGrow()
        {
            if (ActiveTemplate != null)
            {
                return ActiveTemplate.CanGrow();
            }
            return false;
        }

        /// <summary>
        /// Without a canvas the default 1920x1080 is used, the same as RenderSize's start value.
        /// </summary>
        internal Size GetTemplateSize()
        {
            if (ActiveTemplate != null)
            {
                return ActiveTemplate.GetLayoutSize();
            }
            return new Size(1920, 1080);
        }

        /// <summary>
        /// Returns true when no landing page is known or nothing is active, so LoadActiveTemplate
        /// then uses the LandingPage image folder. In Portriat with a portrait landing page the
        /// active ID is compared with that page, otherwise with the landscape one.
        /// </summary>
        internal bool IsOnLandingPage()
        {
            if ((_landingPage!=null || _landingPage_portrait!=null) && _templateIdCurrentActiveTemplate!=-1)
            {
                if (_landingPage_portrait != null && Orientation==TemplateOrientation.Portriat) return _templateIdCurrentActiveTemplate == _landingPage_portrait.TemplateID;
                return _templateIdCurrentActiveTemplate == _landingPage.TemplateID;
            }
            return true;
        }

        /// <summary>
        /// Maps a role ID to the same role in the requested orientation. Example: portrait
        /// requested for voting start 12 with portrait ID 20 gives 20; if the portrait ID is -1, 12
        /// is returned unchanged.
        /// </summary>
        private long FindEquivalant(long id, TemplateOrientation orient)
        {
            // Returning -1 early also keeps it from matching role fields that are still -1.
            if (id == -1) return id;
            // A landscape role ID asked for in landscape does not return here and falls through to
            // the final return id.
            if (id == _templateIdStartTemplate)if (orient==TemplateOrientation.Portriat) return _templateIdStartTemplate_portrait!=-1? _templateIdStartTemplate_portrait : id ;
            if (id == _templateIdVotingStart)if (orient == TemplateOrientation.Portriat) return _templateIdVotingStart_portrait != -1 ? _templateIdVotingStart_portrait : id ;
            if (id == _templateIdVotingSpectate)if (orient == TemplateOrientation.Portriat) return _templateIdVotingSpectate_portrait != -1 ? _templateIdVotingSpectate_portrait : id ;
            if (id == _templateIdVotingEnd)if (orient == TemplateOrientation.Portriat) return _templateIdVotingEnd_portrait != -1 ? _templateIdVotingEnd_portrait : id ;

            // Portrait to landscape does not fall back: if the landscape role ID is -1, -1 is
            // returned and ChangeTemplate rejects it.
            if (id == _templateIdStartTemplate_portrait)if (orient != TemplateOrientation.Portriat) return _templateIdStartTemplate;
            if (id == _templateIdVotingStart_portrait)if (orient != TemplateOrientation.Portriat) return _templateIdVotingStart;
            if (id == _templateIdVotingSpectate_portrait)if (orient != TemplateOrientation.Portriat) return _templateIdVotingSpectate;
            if (id == _templateIdVotingEnd_portrait)if (orient != TemplateOrientation.Portriat) return _templateIdVotingEnd;
            return id;
        }

        /// <summary>
        /// Asking for the ID already active only requests a refresh. An unknown ID is ignored and
        /// the current layout stays on screen.
        /// </summary>
        internal void ChangeTemplate(long newId)
        {
            newId = FindEquivalant(newId, Orientation);
            // Rejects -1 (unset role) and 0, along with any other ID below 1.
            if (newId<1) return;

            templatesReadWriteLockerSlim.EnterReadLock();
            try
            {
                if (newId != _templateIdCurrentActiveTemplate)
                {
                    if (templates.ContainsKey(newId))
                    {
                        // Set before LoadActiveTemplate because that method reads the field to
                        // pick the layout.
                        _templateIdCurrentActiveTemplate = newId;
                        LoadActiveTemplate();
                    }
                }
                else {
                    //update screen because something changed
                    UpdateScreen();
                }
            }
            finally
            {
                templatesReadWriteLockerSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Images are saved through StoreImagesFromTemplate before the layout is stored. Because
        /// TryAddTemplate leaves an entry with the landscape landing page ID alone, calling this
        /// again with the same ID keeps the dictionary's existing layout while _landingPage points
        /// to the new one.
        /// </summary>
        internal void InitializeLandingPage(ClassTemplateLayout landingPage, ClassTemplateLayout landingPage_portrait=null)
        {
            _landingPage = landingPage;
            StoreImagesFromTemplate(_landingPage);
            TryAddTemplate(_landingPage);
            if (landingPage_portrait!=null)
            {
                _landingPage_portrait = landingPage_portrait;
                StoreImagesFromTemplate(_landingPage_portrait);
                TryAddTemplate(_landingPage_portrait);
            }

            // Requests the landscape landing page ID; FindEquivalant swaps it for a portrait one
            // only if that ID also holds a start or voting role, while ChangeToLandingPage chooses
            // the portrait page directly.
            ChangeTemplate(_landingPage.TemplateID);
            if (FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel != null)
            {
                // Removing before adding keeps a single subscription when this runs more than
                // once.
                FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ConnectionStatusChanged -= MainLiveAudioVideoStream_ConnectionStatusChanged;
                FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ConnectionStatusChanged += MainLiveAudioVideoStream_ConnectionStatusChanged;
            }
        }

        /// <summary>
        /// Order matters: the cache reload rebuilds the dictionary, the details are stored before
        /// LoadActiveTemplate reads their SystemGuid for the image folder, images are written, then
        /// server layouts replace cached ones with the same ID before the canvas is built.
        /// </summary>
        internal void Initialize(GlobalSharedDataLib.GalmeTo.Models.SystemUIdetails systemUIdetails)
        {
            LoadKnownTemplates();

            _systemUIDetails = systemUIdetails;

            SaveImagesToDisk(systemUIdetails);

            StoreReceivedTemplates(systemUIdetails);            

            LoadActiveTemplate();

            // Microphone, participant and connection changes only request a refresh;
            // remove-then-add avoids duplicate handlers on repeated calls.
            FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ActiveStatusUpdated -= Apithread_MicrophoneStateUpdated;
            FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ActiveStatusUpdated += Apithread_MicrophoneStateUpdated;
            FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ParticipantsUpdated -= MainLiveAudioVideoStream_ParticipantsUpdated; ;
            FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ParticipantsUpdated += MainLiveAudioVideoStream_ParticipantsUpdated;

            DateTime currentEpoch = DateTime.Now;
            // Rounds up to the next whole minute. Example: at 10:15:20 TotalMinutes is 615.33, the
            // ceiling is 616, so the first tick comes at 10:16:00 after 40 s and every minute
            // after that.
            DateTime targetEpoch = currentEpoch.Date.AddMinutes(Math.Ceiling(currentEpoch.TimeOfDay.TotalMinutes));

            TimerCallback cb = new TimerCallback(MinuteElapsed);
            if (minuteTimer != null)
            {
                // Disposing the previous timer keeps repeated Initialize calls from leaving
                // several timers running.
                minuteTimer.Dispose();
            }
            minuteTimer = new Timer(cb, null, targetEpoch - currentEpoch, TimeSpan.FromMinutes(1));
        }

        
        /// <summary>
        /// Loads the layout list from the host room's cache file and rebuilds the dictionary from
        /// it. A missing file changes nothing, and any exception is logged with its stack trace
        /// instead of being thrown.
        /// </summary>
        private void LoadKnownTemplates()
        {
            //try to load the known templates (previously stored) form the local cache
            try
            {
                string templatedirectoyPartial = GetTemplatesDirectoryForCurrentMeetingHost();
                string templateFilename = Path.Combine(templatedirectoyPartial, _templatesFileName);
                if (File.Exists(templateFilename))
                {
                    //we have templates available on disk, load them
                    byte[] templateFileData = File.ReadAllBytes(templateFilename);
                    // Reverses the EncryptCompress step of StoreInternalTemplateDatabaseToFile,
                    // with the same argument 1, before deserializing.
                    byte[] deKronified = GlobalSharedDataLib.Net.Encryption.Chart.Instance.DeCryptDecrompress(templateFileData, 1);
                    List<ClassTemplateLayout> knownTemplates = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<List<ClassTemplateLayout>>(deKronified);
                    // Reading and decoding happen outside the lock, so a bad file is rejected
                    // before the current layouts are touched.
                    templatesReadWriteLockerSlim.EnterWriteLock();
                    try
                    {
                        // Existing layouts are disposed before the dictionary is cleared; the
                        // landscape landing page is skipped because it is added back right after.
                        foreach (KeyValuePair<long, ClassTemplateLayout> kvp in templates)
                        {
                            if (kvp.Value!=_landingPage)kvp.Value.Dispose();
                        }
                        templates.Clear();
                        if (_landingPage != null)
                        {
                            templates.Add(_landingPage.TemplateID, _landingPage);
                        }
                        foreach (ClassTemplateLayout kt in knownTemplates)
                        {
                            // Role IDs are not cleared here; TryAddTemplate overwrites the ones
                            // whose role appears again in the cached list.
                            TryAddTemplate(kt);
                        }
                    }
                    finally
                    {
                        templatesReadWriteLockerSlim.ExitWriteLock();
                    }

                }
            }
            catch (Exception ex)
            {
                GalmeTo.GlobalObjects.utils?.LogInstanceMessage("Warning: LoadKnownTemplates() failed for reason:" + ex.StackTrace);
            }
        }


        /// <summary>
        /// Timer callback on a thread-pool thread; only sets the refresh flag, so the screen
        /// redraws at each minute boundary.
        /// </summary>
        private void MinuteElapsed(object state)
        {
            UpdateScreen();
        }

        private void MainLiveAudioVideoStream_ConnectionStatusChanged()
        {
            UpdateScreen();
        }

        private void MainLiveAudioVideoStream_ParticipantsUpdated()
        {
            UpdateScreen();
        }

        private void Apithread_MicrophoneStateUpdated(bool obj)
        {
            UpdateScreen();
        }

        /// <summary>
        /// Per-minute refresh timer created in Initialize.
        /// </summary>
        private Timer minuteTimer;

        /// <summary>
        /// Deserializes each received TemplateContents and adds it under the write lock; a later
        /// entry with an ID already present replaces the earlier one. The cache file is then
        /// written on a thread-pool task after the lock is released.
        /// </summary>
        private void StoreReceivedTemplates(GlobalSharedDataLib.GalmeTo.Models.SystemUIdetails systemUIdetails)
        {
            templatesReadWriteLockerSlim.EnterWriteLock();
            try
            {
                foreach (GlobalSharedDataLib.GalmeTo.Models.UItemplateDetails ut in systemUIdetails.uiTemplateDetails)
                {
                    ClassTemplateLayout newTemplate = GlobalSharedDataLib.Net.Utilities.Serialization.DeserializeObject<ClassTemplateLayout>(ut.TemplateContents);
                    TryAddTemplate(newTemplate);
                }
            }
            finally
            {
                templatesReadWriteLockerSlim.ExitWriteLock();
            }
            Task.Run(() => StoreInternalTemplateDatabaseToFile());
        }

        /// <summary>
        /// Folder is the application root joined with the host room GUID text, shared by loading
        /// and saving so both use one file per room.
        /// </summary>
        private string GetTemplatesDirectoryForCurrentMeetingHost()
        {
            string roomGUID = EasyConfConnectLibV2.Net.Models.GlobalObjects.topSettings.homeUserAccountData.HostRoomGuid.ToString();
            string path = EasyConfConnectLibV2.Net.Models.GlobalObjects.ApplicationRootPath;
            string roomDir = Path.Combine(path, roomGUID);
            return roomDir;
        }

        /// <summary>
        /// Serializes every stored layout, passes the bytes through EncryptCompress with argument 1
        /// and writes the whole file, replacing what was there.
        /// </summary>
        private void StoreInternalTemplateDatabaseToFile()
        {
            List<ClassTemplateLayout> knowntemplates = templates.Values.ToList();            
            byte[] serialized = GlobalSharedDataLib.Net.Utilities.Serialization.SerializeObject<List<ClassTemplateLayout>>(knowntemplates);
            byte[] kronified = GlobalSharedDataLib.Net.Encryption.Chart.Instance.EncryptCompress(serialized, 1);
            File.WriteAllBytes(Path.Combine(GetTemplatesDirectoryForCurrentMeetingHost(), _templatesFileName), kronified);
        }

        /// <summary>
        /// New IDs are added; an existing ID is replaced unless it is the landscape landing page.
        /// Roles are then read by substring search in TemplateProperties, so one layout can hold
        /// several roles and the last one added wins each role.
        /// </summary>
        private void TryAddTemplate(ClassTemplateLayout template)
        {
            bool newTemplateAdded = false;
            if (!templates.ContainsKey(template.TemplateID))
            {                
                templates.Add(template.TemplateID, template);
                newTemplateAdded = true;
            }
            else
            {                
                // A layout with the landscape landing page ID never overwrites the stored one, and
                // returning here also skips role detection for it.
                if (template.TemplateID == _landingPage.TemplateID)
                {
                    return;
                }
                ClassTemplateLayout oldTemplate = templates[template.TemplateID];
                bool needswap = true;
                if (needswap)
                {
                    templates.Remove(oldTemplate.TemplateID);                    
                    templates.Add(template.TemplateID, template);
                    newTemplateAdded = true;
                }
            }        
            if (newTemplateAdded)
            {
                Console.WriteLine(template.TemplateName + " - " + template.TemplateProperties);
                // Any properties text containing "portrait" goes to the portrait branch, where
                // waiting room and technician roles are not recorded.
                if (template.TemplateProperties.Contains("portrait"))
                {
                    // "easyconf-connect-start" does not occur inside
                    // "easyconf-connect-voting-start", so a voting layout is not taken for the
                    // start layout.
                    if (template.TemplateProperties.Contains("easyconf-connect-start"))
                    {
                        _templateIdStartTemplate_portrait = template.TemplateID;
                    }
                    if (template.TemplateProperties.Contains("easyconf-connect-voting-start"))
                    {
                        _templateIdVotingStart_portrait = template.TemplateID;
                    }
                    if (template.TemplateProperties.Contains("easyconf-connect-voting-end"))
                    {
                        _templateIdVotingEnd_portrait = template.TemplateID;
                    }
                    if (template.TemplateProperties.Contains("easyconf-connect-voting-spectate"))
                    {
                        _templateIdVotingSpectate_portrait = template.TemplateID;       
                    }
                }
                else
                {
                    if (template.TemplateProperties.Contains("easyconf-connect-start"))
                    {
                        _templateIdStartTemplate = template.TemplateID;
                        // The first landscape start layout becomes active when nothing is selected
                        // yet, giving LoadActiveTemplate something to show after Initialize.
                        if (_templateIdCurrentActiveTemplate == -1)
                        {
                            _templateIdCurrentActiveTemplate = _templateIdStartTemplate;
                        }
                    }
                    if (template.TemplateProperties.Contains("easyconf-connect-voting-start"))
                    {
                        _templateIdVotingStart = template.TemplateID;
                    }
                    if (template.TemplateProperties.Contains("easyconf-connect-voting-end"))
                    {
                        _templateIdVotingEnd = template.TemplateID;
                    }
                    if (template.TemplateProperties.Contains("easyconf-connect-voting-spectate"))
                    {
                        _templateIdVotingSpectate = template.TemplateID;
                    }
                    if (template.TemplateProperties.Contains("easyconf-connect-waitingroom"))
                    {
                        _templateIdWaitingRoomTemplate = template.TemplateID;
                    }
                    if (template.TemplateProperties.Contains("easyconf-connect-technician"))
                    {
                        _templateIdTechnicianTemplate = template.TemplateID;
                    }
                }
            }

        }

        /// <summary>
        /// Rebuilds the canvas for the current ID on a thread-pool task and returns at once.
        /// </summary>
        internal void ForeTemplateReload()
        {
            Task.Run(() => LoadActiveTemplate());
        }

        /// <summary>
        /// Under the read lock, detaches and disposes the old canvas, chooses the image folder,
        /// then creates and starts a canvas for the current ID. Nothing happens when no ID is set
        /// or the ID is not stored.
        /// </summary>
        private void LoadActiveTemplate()
        {
            if (_templateIdCurrentActiveTemplate != -1)
            {
                templatesReadWriteLockerSlim.EnterReadLock();
                try
                {
                    if (templates.ContainsKey(_templateIdCurrentActiveTemplate))
                    {
                        if (ActiveTemplate != null)
                        {
                            // The old canvas is detached from both callbacks before disposal so it
                            // raises no more screen updates or resizes.
                            ActiveTemplate.RemoveRendered(ActiveTemplate_ScreenUpdated);
                            RenderSizeChanged -= ActiveTemplate.Resize;
                            ActiveTemplate.Dispose();
                            ActiveTemplate = null;
                        }
                        string relativePathImages = "";
                        // Landing pages use the LandingPage folder, the same one set as
                        // AppUtilities.cacheDirectory in the constructor; other layouts use the
                        // system GUID folder filled by SaveImagesToDisk.
                        if(IsOnLandingPage())
                        {
                            relativePathImages = "LandingPage";
                        }
                        else 
                        {
                            // Before Initialize has run no system details exist, so the
                            // LandingPage folder is the fallback.
                            if (_systemUIDetails == null)
                            {
                                Console.WriteLine("------------------------");
                                relativePathImages = "LandingPage";
                            }
                            else relativePathImages = _systemUIDetails.SystemGuid.ToString();
                        }
                        string path = EasyConfConnectLibV2.Net.Models.GlobalObjects.ApplicationRootPath;
                        string fullPath = Path.Combine(path, relativePathImages);
                        // The image folder is set before the new canvas starts rendering so its
                        // text rendering resolves images from the right place.
                        TextRenderer.SetImageFolder(fullPath);

                        ActiveTemplate = new SynopticCanvas();
                        ActiveTemplate.BeginRender(templates[_templateIdCurrentActiveTemplate], mouseEventListener, objectPainter);
                        // Removing before adding guarantees one subscription of
                        // ActiveTemplate_ScreenUpdated.
                        ActiveTemplate.RemoveRendered(ActiveTemplate_ScreenUpdated);
                        ActiveTemplate.AddRendered(ActiveTemplate_ScreenUpdated);
                    }
                    else
                    {
                        //we dont have this template
                    }
                }
                finally
                {
                    templatesReadWriteLockerSlim.ExitReadLock();
                }
            }
            else
            {
                //we dont have an active template at this time
            }
        }



        /// <summary>
        /// Passes the canvas's rendered bitmaps to ScreenUpdated subscribers unchanged.
        /// </summary>
        private void ActiveTemplate_ScreenUpdated(Bitmap image, Bitmap imageFront)
        {
            ScreenUpdated?.Invoke(image, imageFront);
        }



        /// <summary>
        /// Details from the last Initialize; LoadActiveTemplate takes the image folder from their
        /// SystemGuid.
        /// </summary>
        private GlobalSharedDataLib.GalmeTo.Models.SystemUIdetails _systemUIDetails;
        /// <summary>
        /// Writes received images into the application root folder named after the system GUID. An
        /// empty GUID shows an alert and writes nothing.
        /// </summary>
        private void SaveImagesToDisk(GlobalSharedDataLib.GalmeTo.Models.SystemUIdetails systemUIdetails)
        {
            if (systemUIdetails.SystemGuid == Guid.Empty)
            {
                GalmeTo.GlobalObjects.mainDisplay.mainDisplayView.ShowAlert("We received invalid data from server and cannot show images, maybe a server reset will work.");
                return;
            }
            string relativePath = systemUIdetails.SystemGuid.ToString();
            string path = EasyConfConnectLibV2.Net.Models.GlobalObjects.ApplicationRootPath;
            string fullPath = Path.Combine(path, relativePath);
            try
            {
                if (!Directory.Exists(fullPath)) Directory.CreateDirectory(fullPath);

                // The base path ends with a separator so a sibling folder whose name merely starts
                // with the same text does not pass the StartsWith test.
                string baseDirectory = Path.GetFullPath(fullPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

                foreach (GlobalSharedDataLib.GalmeTo.Models.UIimageDetail ips in systemUIdetails.UIimageDetails)
                {
                    // GetFullPath resolves segments such as "..", so a file name that leads out of
                    // the folder is caught by the check below.
                    string ImagePath = Path.GetFullPath(Path.Combine(fullPath, ips.filename));
                    if (!ImagePath.StartsWith(baseDirectory, StringComparison.Ordinal))
                    {
                        //the image name does not resolve to a file inside the image folder, skip it
                        continue;
                    }
                    // Files already on disk are left untouched; only missing names are written,
                    // and only when bytes were sent.
                    if (!File.Exists(ImagePath))
                    {
                        //the server will only transmit the image if it is not cached or outdated on our side, so this means we received the image so we store it locally
                        if (ips.imageContents != null)
                        {
                            File.WriteAllBytes(ImagePath, ips.imageContents);
                        }
                        else
                        {
                            //image bytes were not received. Skip storing the image.
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An IO error stops the loop; images written before it stay on disk.
                Console.WriteLine("!!!!!!!!!!" + ex.Message);
                Console.WriteLine(ex.StackTrace);

            }
        }


        /// <summary>
        /// Forwards a left-button release at the given point to the canvas; coordinates are passed
        /// through unchanged and nothing happens without a canvas.
        /// </summary>
        internal void Click(float x, float y)
        {
            if (ActiveTemplate != null)
            {
                ActiveTemplate.HandleMouseUp(System.Windows.Forms.MouseButtons.Left, x, y);
            }
            else
            {

            }
        }

        /// <summary>
        /// Forwards wheel delta and position to the canvas without changes.
        /// </summary>
        internal void MouseWheel(int delta, float x, float y)
        {
            if (ActiveTemplate != null)
            {
                ActiveTemplate.HandleMouseWheel(delta, x, y);
            }
            else
            {
                //not processing because not on correct screen
            }
        }

        /// <summary>
        /// Forwards current and previous drag points so the canvas can work out the movement
        /// between them.
        /// </summary>
        internal void MouseDrag(System.Drawing.PointF locationPoint, System.Drawing.PointF previousLocationPoint)
        {
            if (ActiveTemplate != null)
            {
                ActiveTemplate.HandleDragRegion(locationPoint, previousLocationPoint);
            }
            else
            {
                //not processing because not on correct screen
            }
        }


        /// <summary>
        /// Returns null when the owner's ReferenceTemplateId is 0 or not stored; otherwise returns
        /// the result of AppUtilities.XmlDeepCopy applied to the stored layout.
        /// </summary>
        internal ClassTemplateLayout GetReferenceTemplate(ClassTemplateLayout owner)
        {
            if (owner.ReferenceTemplateId != 0)
            {
                //just return this template we have it
                try
                {
                    if (templates.ContainsKey(owner.ReferenceTemplateId))
                    {
                        return AppUtilities.XmlDeepCopy<ClassTemplateLayout>(templates[owner.ReferenceTemplateId]);
                    }
                    else return null;
                }
                finally
                {

                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null until the meeting owner's details are set. Otherwise lists every .jpg name,
        /// lower-cased and without its path, found in the owner's system GUID folder, which is the
        /// folder SaveImagesToDisk writes to.
        /// </summary>
        internal GlobalSharedDataLib.GalmeTo.Models.SystemUIdetails GetUIDetails()
        {
            if (!FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.MeetingOwnerDetails.IsSet)
            { 
                //we dont have the owner details yet
                return null;
            }
            GlobalSharedDataLib.GalmeTo.Models.SystemUIdetails systemUIdetails = new GlobalSharedDataLib.GalmeTo.Models.SystemUIdetails(FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.myIdentity.MeetingOwnerDetails.SystemGuid);
            string relativePath = systemUIdetails.SystemGuid.ToString();
            string path = EasyConfConnectLibV2.Net.Models.GlobalObjects.ApplicationRootPath;
            string fullPath = Path.Combine(path, relativePath);
            try
            {
                // The folder is created when missing, so a first call returns an empty image list
                // rather than failing.
                if (!Directory.Exists(fullPath)) Directory.CreateDirectory(fullPath);

                string[] files = Directory.GetFiles(fullPath, "*.jpg");
                foreach (string f in files)
                {
                    GlobalSharedDataLib.GalmeTo.Models.UIimageDetail imageip = new GlobalSharedDataLib.GalmeTo.Models.UIimageDetail();
                    imageip.filename = Path.GetFileName(f).ToLower();
                    systemUIdetails.UIimageDetails.Add(imageip);
                }
            }
            catch
            {
                //continue, we dont always need them
            }
            return systemUIdetails;
        }










        #region template switch helpers
        /// <summary>
        /// The vote index (default -1, none) is stored before the switch. Each helper passes a
        /// landscape role ID; ChangeTemplate maps it to portrait when needed and ignores it when
        /// the role is still -1.
        /// </summary>
        internal void ChangeToVotingStartTemplate(int castedVote=-1)
        {
            CastedVoteIndex = castedVote;
            ChangeTemplate(_templateIdVotingStart);
        }

        internal void ChangeToVotingSpectateTemplate()
        {
            ChangeTemplate(_templateIdVotingSpectate);
        }

        internal void ChangeToVotingEndTemplate()
        {
            ChangeTemplate(_templateIdVotingEnd);
        }

        internal void ChangeToStartTemplate()
        {
            ChangeTemplate(_templateIdStartTemplate);
        }

        internal void ChangeToWaitingRoomTemplate()
        {
            ChangeTemplate(_templateIdWaitingRoomTemplate);
        }

        internal void ChangeToTechnicianTemplate()
        {
            ChangeTemplate(_templateIdTechnicianTemplate);
            // After the switch the main display view's Repos is called.
            GalmeTo.GlobalObjects.mainDisplay.mainDisplayView.Repos();
        }


        internal void ChangeToLandingPage()
        {
            // UnsetInForm runs first, even when no landing page is set; the portrait landing page
            // is chosen directly when Orientation is Portriat and one exists.
            WebViewHost.UnsetInForm(FormEasyConfConnect.main.mainDisplayView, true);
            if (_landingPage!=null)
            {
                if (Orientation == TemplateOrientation.Portriat && _landingPage_portrait!=null) ChangeTemplate(_landingPage_portrait.TemplateID);
                else ChangeTemplate(_landingPage.TemplateID);
            }
        }
        #endregion
        #region special ui templates

        internal void UpdateVotingResults()
        {
            // The early return matters: with nothing active (-1), an unset role ID (also -1) would
            // otherwise match and request a refresh.
            if (_templateIdCurrentActiveTemplate == -1) return;
            // Only the six voting role layouts, landscape and portrait, are refreshed; a layout
            // that matches in both chains just sets the flag twice.
            if (_templateIdCurrentActiveTemplate == _templateIdVotingStart)
            {
                UpdateScreen();
            }
            else if (_templateIdCurrentActiveTemplate == _templateIdVotingSpectate)
            {
                UpdateScreen();
            }
            else if (_templateIdCurrentActiveTemplate == _templateIdVotingEnd)
            {
                UpdateScreen();
            }
            if (_templateIdCurrentActiveTemplate == _templateIdVotingStart_portrait)
            {
                UpdateScreen();
            }
            else if (_templateIdCurrentActiveTemplate == _templateIdVotingSpectate_portrait)
            {
                UpdateScreen();
            }
            else if (_templateIdCurrentActiveTemplate == _templateIdVotingEnd_portrait)
            {
                UpdateScreen();
            }

        }

        internal void CastVote(int index)
        {
            // Choosing the same index again does nothing, so a repeated tap neither sends a second
            // vote nor redraws.
            if (CastedVoteIndex != index)
            {
                CastedVoteIndex = index;
                // The vote is sent through the stream before the refresh is requested.
                FormEasyConfConnect.MainLiveAudioVideoStream.CastVote(CastedVoteIndex);
                UpdateScreen();
            }
        }
        #endregion

        #region graphical cached image storage for active templte

        /// <summary>
        /// Passes each image field together with its hash field by ref to AppUtilities.SaveToCache,
        /// which may rewrite either. Only clockSettings, TouchIconMultivoteAnswerHash and each
        /// ConnectAllAudioControlSettings are checked for null; the other arrays and IconObjects
        /// must be set.
        /// </summary>
        private void StoreImagesFromTemplate(ClassTemplateLayout template)
        {
            if (template.clockSettings != null)
            {
                AppUtilities.SaveToCache(ref template.clockSettings.ImageClockBytes, ref template.clockSettings.ImageClockBytesHash);
                AppUtilities.SaveToCache(ref template.clockSettings.ImageClockDialHourBytes, ref template.clockSettings.ImageClockDialHourBytesHash);
                AppUtilities.SaveToCache(ref template.clockSettings.ImageClockDialMinuteBytes, ref template.clockSettings.ImageClockDialMinuteBytesHash);
                AppUtilities.SaveToCache(ref template.clockSettings.ImageClockDialSecondBytes, ref template.clockSettings.ImageClockDialSecondBytesHash);
                AppUtilities.SaveToCache(ref template.clockSettings.ImageClockTopBytes, ref template.clockSettings.ImageClockTopBytesHash);
            }


            AppUtilities.SaveToCache(ref template.ImageBackGround, ref template.ImageBackGroundHash);

            AppUtilities.SaveToCache(ref template.IconImage, ref template.IconImageHash);

            AppUtilities.SaveToCache(ref template.IconImageDefaultNoImage, ref template.IconImageDefaultNoImageHash);
            AppUtilities.SaveToCache(ref template.IconImageDefaultNoDelegateImage, ref template.IconImageDefaultNoDelegateImageHash);


            AppUtilities.SaveToCache(ref template.AttendanceImage, ref template.AttendanceImageHash);
            AppUtilities.SaveToCache(ref template.AttendanceVotingImage, ref template.AttendanceVotingImageHash);
            AppUtilities.SaveToCache(ref template.SpeakerImageRed, ref template.SpeakerImageRedHash);
            AppUtilities.SaveToCache(ref template.SpeakerImageYellow, ref template.SpeakerImageYellowHash);
            AppUtilities.SaveToCache(ref template.SpeakerImageGreen, ref template.SpeakerImageGreenHash);

            AppUtilities.SaveToCache(ref template.AttendanceImagePhoto, ref template.AttendanceImagePhotoHash);
            AppUtilities.SaveToCache(ref template.AttendanceVotingImagePhoto, ref template.AttendanceVotingImagePhotoHash);
            AppUtilities.SaveToCache(ref template.SpeakerImageRedPhoto, ref template.SpeakerImageRedPhotoHash);
            AppUtilities.SaveToCache(ref template.SpeakerImageYellowPhoto, ref template.SpeakerImageYellowPhotoHash);
            AppUtilities.SaveToCache(ref template.SpeakerImageGreenPhoto, ref template.SpeakerImageGreenPhotoHash);

            AppUtilities.SaveToCache(ref template.ChairmanImage, ref template.ChairmanImageHash);



            AppUtilities.SaveToCache(ref template.IconImageVoteCasted, ref template.IconImageVoteCastedHash);

            AppUtilities.SaveToCache(ref template.IconImageVoteCastedPhoto, ref template.IconImageVoteCastedPhotoHash);

            // Loops run over the hash array's length, so each image array must be at least as long
            // as its hash array.
            for (int i = 0; i < template.IconVotingAnswerHash.Length; i++)
                AppUtilities.SaveToCache(ref template.IconVotingAnswer[i], ref template.IconVotingAnswerHash[i]);

            for (int i = 0; i < template.IconVotingAnswerPhotoHash.Length; i++)
                AppUtilities.SaveToCache(ref template.IconVotingAnswerPhoto[i], ref template.IconVotingAnswerPhotoHash[i]);


            for (int i = 0; i < template.IconVotingAnswerMultiHash.Length; i++)
                AppUtilities.SaveToCache(ref template.IconVotingAnswerMulti[i], ref template.IconVotingAnswerMultiHash[i]);

            for (int i = 0; i < template.IconVotingAnswerMultiPhotoHash.Length; i++)
                AppUtilities.SaveToCache(ref template.IconVotingAnswerMultiPhoto[i], ref template.IconVotingAnswerMultiPhotoHash[i]);


            for (int i = 0; i < template.IconVotingAnswerMultiIndivHash.Length; i++)
                AppUtilities.SaveToCache(ref template.IconVotingAnswerMultiIndiv[i], ref template.IconVotingAnswerMultiIndivHash[i]);

            for (int i = 0; i < template.IndivIconVotingAnswerHash.Length; i++)
                AppUtilities.SaveToCache(ref template.IndivIconVotingAnswer[i], ref template.IndivIconVotingAnswerHash[i]);

            for (int i = 0; i < template.TouchIconVotingAnswerHash.Length; i++)
                AppUtilities.SaveToCache(ref template.TouchIconVotingAnswer[i], ref template.TouchIconVotingAnswerHash[i]);

            if (template.TouchIconMultivoteAnswerHash != null)
            {
                for (int i = 0; i < template.TouchIconMultivoteAnswerHash.Length; i++)
                    AppUtilities.SaveToCache(ref template.TouchIconMultivoteAnswer[i], ref template.TouchIconMultivoteAnswerHash[i]);
            }

            for (int i = 0; i < template.BatteryStatusHash.Length; i++)
                AppUtilities.SaveToCache(ref template.BatteryStatus[i], ref template.BatteryStatusHash[i]);

            for (int i = 0; i < template.SignalStrengthStatusHash.Length; i++)
                AppUtilities.SaveToCache(ref template.SignalStrengthStatus[i], ref template.SignalStrengthStatusHash[i]);

            AppUtilities.SaveToCache(ref template.IconVotingAnswerCastedOnly, ref template.IconVotingAnswerCastedOnlyHash);


            AppUtilities.SaveToCache(ref template.IconPlus, ref template.IconPlusHash);
            AppUtilities.SaveToCache(ref template.IconMinus, ref template.IconMinusHash);

            AppUtilities.SaveToCache(ref template.IconOK, ref template.IconOKHash);
            AppUtilities.SaveToCache(ref template.IconEdit, ref template.IconEditHash);
            AppUtilities.SaveToCache(ref template.IconListUp, ref template.IconListUpHash);
            AppUtilities.SaveToCache(ref template.IconListDown, ref template.IconListDownHash);
            AppUtilities.SaveToCache(ref template.IconListDelOn, ref template.IconListDelOnHash);
            AppUtilities.SaveToCache(ref template.IconListDelRequest, ref template.IconListDelRequestHash);
            AppUtilities.SaveToCache(ref template.IconListDelNeutral, ref template.IconListDelNeutralHash);
            AppUtilities.SaveToCache(ref template.IconListCancel, ref template.IconListCancelHash);
            AppUtilities.SaveToCache(ref template.IconListMicNeutral, ref template.IconListMicNeutralHash);

            AppUtilities.SaveToCache(ref template.IndivIconNotVoted, ref template.IndivIconNotVotedHash);
            AppUtilities.SaveToCache(ref template.TouchIconImage, ref template.TouchIconImageHash);
            AppUtilities.SaveToCache(ref template.TouchActive, ref template.TouchActiveHash);
            AppUtilities.SaveToCache(ref template.TouchInactive, ref template.TouchInactiveHash);
            AppUtilities.SaveToCache(ref template.IconListExpandMinus, ref template.IconListExpandMinusHash);
            AppUtilities.SaveToCache(ref template.IconListExpandPlus, ref template.IconListExpandPlusHash);


            AppUtilities.SaveToCache(ref template.SynopticCameraIcon, ref template.SynopticCameraIconHash);

            foreach (var io in template.IconObjects)
            {
                AppUtilities.SaveToCache(ref io.IconImage, ref io.IconImageHash);
                AppUtilities.SaveToCache(ref io.IconActiveImage, ref io.IconActiveImageHash);

                // Only the built-in connect-all quick control carries extra input and output
                // icons; its settings may be absent.
                switch (io.type)
                {
                    case GlobalSharedDataLib.GalmeTo.Models.Enums.EnumDragDropType.BUILTIN_CONNECTALLQUICKCONTROL:
                        ConnectAllAudioControlSettings con = io.ConnectAllAudioControlSettings;
                        if (con != null)
                        {
                            AppUtilities.SaveToCache(ref con.InputIcon, ref con.InputIconHash);
                            AppUtilities.SaveToCache(ref con.OutputIcon, ref con.OutputIconHash);
                        }
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Only sets the flag; the refresh thread redraws within about 100 ms, so callers on any
        /// thread, including timer and stream callbacks, return at once.
        /// </summary>
        internal void UpdateScreen()
        {
            _updateScreen = true;
        }
    }
}
