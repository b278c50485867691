namespace IXMETEC
{
    /// <summary>
    /// Settings shared by the whole project.
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// Sorting orders of the UI canvases, higher drawn on top: the session menu and the minimap
        /// at the bottom, then the mini-games, the phone, the binder, the notifications and the
        /// loading screen over everything. SessionMenu and Binder + 1 are also used as Canvas720p
        /// layers, so they stay within 0 to 6; Minimap + 1 is the apartment minimap.
        /// </summary>
        public static class UISortOrder
        {
            public const int SessionMenu = 0;
            public const int Minimap = 1;
            public const int Quizz = 3;
            public const int WordReorder = 3;
            public const int Phone = 4;
            public const int Binder = 5;
            public const int Notification = 7;
            public const int LoadingScreen = 8;
        }
    }
}
