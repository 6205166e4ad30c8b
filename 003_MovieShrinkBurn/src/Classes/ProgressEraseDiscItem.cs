/*
 * Erases the disc in the selected burning drive and reports this as one progress row. The
 * constructor adds the row to the shared progress list and clones the selected drive. Run then
 * sets the row active and indeterminate in the erase phase, erases the clone's disc with the tray
 * kept closed, and reloads the drive. RunFinish passes completion on to the row. The cloned drive
 * is disposed only by the finalizer.
 */
using MovieShrinkBurn.Enumerations;
using Adav2.Interop;
using Ash_Lang2.Interop;
using System.Collections.ObjectModel;

namespace MovieShrinkBurn.Classes {

    internal class ProgressEraseDiscItem {

        private EraseProject        eraserProject;
        private DiscEraser          eraser;
        private Drive               m_TargetDrive                   = null;

        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private ProgressBaseItem    m_EraseProgressItem             = null;

        public ProgressEraseDiscItem(ObservableCollection<MovieShrinkBurn.Interfaces.IProgressBaseItem> progressList, MovieShrinkBurn.Classes.Adav.BurningData burningData) {

            string sLabel = Lang._("MovieShrinkBurn.ProgressEraseDiscItem.Label", "Erase the disc");

            m_EraseProgressItem = new ProgressBaseItem(null, sLabel, 0);
            // The row shows in the list from construction on, before Run is called.
            progressList.Add(m_EraseProgressItem);

            // An own clone: the finalizer disposes it, and the burn project goes on with the
            // selected drive's object.
            m_TargetDrive = (Drive)burningData.SelectedDrive.ADAVDrive.Clone();
        }

        ~ProgressEraseDiscItem() {

            if (m_TargetDrive != null) {
                m_TargetDrive.Dispose();
            }
            m_TargetDrive = null;
        }

        public void Run() {

            log.Info("AdavHelper - Erasing: start");

            try {
                m_EraseProgressItem.IsActiveProgress = true;
                m_EraseProgressItem.IsProgressIndeterminate = true;
                m_EraseProgressItem.Phase = EncoderPhases.EncoderPhase.Erase;

                eraserProject = new EraseProject();
                eraserProject.SetDestDisc(m_TargetDrive.Disc);

                eraser = new DiscEraser(eraserProject);
                // Keeps the tray closed once erasing ends.
                eraser.OpenTray = false;
                eraser.Erase();
                log.Info("AdavHelper - Erasing: done");

                log.Info("AdavHelper - Erasing: reload drive");
                // Refreshes the clone's view of the now-erased disc. If Erase throws, this step is
                // skipped and the exception leaves Run after the finally block.
                m_TargetDrive.Reload();

            } finally 
            {
                // This only drops the references; neither object is disposed here.
                if (eraser        != null) eraser         = null;
                if (eraserProject != null) eraserProject  = null;
            }
        }

        public void RunFinish() {
            m_EraseProgressItem.RunFinish();
        }
    }
}
