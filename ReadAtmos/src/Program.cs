namespace Read_Atmos {
    static class Program {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // This call blocks until the main form closes; Initialize must run before it.
            Application.Run(new MainForm());
        }
    }
}
