namespace WritingHelper
{
    public static class Common
    {
        /// <summary>
        /// The reference styles offered on the project info screen; the name is stored in the project.
        /// </summary>
        public enum ReferenceStyle
        {
            APA,
            Chicago,
            Harvard,
            IEEE,
            MLA,
            Turabian
        }
    }
}
