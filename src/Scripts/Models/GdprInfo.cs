/*
 * A serializable pair of GDPR warning and consent texts, both null until set.
 */
using System;
using UnityEngine;

namespace BraviLor.Scripts.Models
{
    [Serializable]
    public class GdprInfo
    {
        public string GdprWarningText;
        public string GdprConsentText;
    }
}
