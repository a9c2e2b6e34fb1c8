namespace BriviTec.Resource
{
    /// <summary>
    /// Activation state of the copy.
    /// </summary>
    public static class ActivateTools
    {
        /// <summary>
        /// True only when an activation record is found. No activation source is present in this
        /// build, so the copy is reported as not activated.
        /// </summary>
        public static bool VerifyIsRegister()
        {
            return false;
        }
    }
}
