/*
 * Static schedulers, each paired with a TaskFactory, give each kind of background work its own
 * concurrency limit. Thumbnails allow 2 tasks at once, previews, EXIF and subfolder checks 1 each,
 * IP resolution 20 and shell thumbnails 5. The three STA schedulers take their thread counts from
 * user settings. Each limit counts only the tasks started through its own factory. Every field is
 * created once, when its class is first used.
 */
using System.Threading.Tasks;

namespace OneCommander
{
    public static class FactoryThumbMagick
    {
        public static readonly LimitedConcurrencyLevelTaskScheduler TaskSchedulerThumbs = new LimitedConcurrencyLevelTaskScheduler(2);
        public static readonly TaskFactory factory = new TaskFactory(TaskSchedulerThumbs);
    }
    /// <summary>
    /// With a limit of one, previews run one at a time in the order they were queued.
    /// </summary>
    public static class FactoryPreviewMagick
    {
        /// <summary>
        /// A static <see cref="LimitedConcurrencyLevelTaskScheduler"/>with just one thread.
        /// </summary>
        public static readonly LimitedConcurrencyLevelTaskScheduler TaskSchedulerPreview = new LimitedConcurrencyLevelTaskScheduler(1);
        public static readonly TaskFactory factory = new TaskFactory(TaskSchedulerPreview);
    }

    public static class FactoryIPResolve
    {
        /// <summary>
        /// Up to 20 resolutions may be in progress at once.
        /// </summary>
        public static readonly LimitedConcurrencyLevelTaskScheduler TaskSchedulerIP = new LimitedConcurrencyLevelTaskScheduler(20);
        public static readonly TaskFactory factory = new TaskFactory(TaskSchedulerIP);
    }

    public static class FactoryEXIF
    {
        /// <summary>
        /// A static <see cref="LimitedConcurrencyLevelTaskScheduler"/>with just one thread.
        /// </summary>
        public static readonly LimitedConcurrencyLevelTaskScheduler TaskSchedulerEXIF = new LimitedConcurrencyLevelTaskScheduler(1);

        public static readonly TaskFactory factory = new TaskFactory(TaskSchedulerEXIF);
    }

    public static class FactoryHasSubfolders
    {
        /// <summary>
        /// FolderData queues its subfolder checks here, so folders are checked one after another in
        /// the order their HasSubfolders was first read.
        /// </summary>
        public static readonly LimitedConcurrencyLevelTaskScheduler TaskSchedulerHasSubfolders = new LimitedConcurrencyLevelTaskScheduler(1);

        public static readonly TaskFactory factory = new TaskFactory(TaskSchedulerHasSubfolders);

    }
    public static class FactoryShellThumb
    {
        public static readonly LimitedConcurrencyLevelTaskScheduler TaskSchedulerShellThumb = new LimitedConcurrencyLevelTaskScheduler(5);
        public static readonly TaskFactory factory = new TaskFactory(TaskSchedulerShellThumb);
    }

    /// <summary>
    /// The thread counts are read once, when this class is first used, so later changes to those
    /// settings do not resize these schedulers; IconScheduler runs FolderData's icon loads.
    /// </summary>
    public static class FactorySTA
    {
        public static readonly System.Threading.Tasks.Schedulers.StaTaskScheduler IconScheduler = new System.Threading.Tasks.Schedulers.StaTaskScheduler(Properties.Settings.Default.ThreadsForIcons);
        public static readonly System.Threading.Tasks.Schedulers.StaTaskScheduler MyStaMetadata = new System.Threading.Tasks.Schedulers.StaTaskScheduler(Properties.Settings.Default.ThreadsForMetadata);
        public static readonly System.Threading.Tasks.Schedulers.StaTaskScheduler MyStaThumbs = new System.Threading.Tasks.Schedulers.StaTaskScheduler(Properties.Settings.Default.ThreadsForThumbs);
    }
}
