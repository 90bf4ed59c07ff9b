namespace Read_Atmos {
    static class ApplicationConfiguration {
        /// <summary>
        /// Initializes the application configuration, enabling visual styles.
        /// </summary>
        /// <remarks>Call this method before running the application to ensure that visual styles
        /// are enabled according to system settings. This is typically required for new Windows Forms
        /// applications targeting .NET.</remarks>
        public static void Initialize() {
            // Visual styles apply only to windows created after this call.
            Application.EnableVisualStyles();
            // This throws if any window already exists, so it must run before the form is created.
            Application.SetCompatibleTextRenderingDefault(false);
           }
    }
}
