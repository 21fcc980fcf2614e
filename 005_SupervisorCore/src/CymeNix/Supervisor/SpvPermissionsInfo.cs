/*
 * Serializable map from each user level to its list of allowed tasks, exposed directly so callers
 * fill and change it in place.
 */
using System;
using System.Collections.Generic;

namespace CymeNix.Supervisor
{
    [Serializable()]
    public class SpvPermissionsInfo
    {
        private Dictionary<SpvUserLevel, List<SpvAllowedTask>> permissions = new Dictionary<SpvUserLevel, List<SpvAllowedTask>>();

        public Dictionary<SpvUserLevel, List<SpvAllowedTask>> Permissions
        {
            get { return this.permissions; }
        }

    }
}
