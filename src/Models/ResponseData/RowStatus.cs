/*
 * Marks a row's change state, with None as the zero default before Added, Modified and Deleted.
 */
using System.Net.NetworkInformation;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.RequestData;
using DorreZo.Models.ResponseData;

namespace DorreZo.Models.ResponseData
{
     public enum RowStatus
     {
        None = 0,
        Added = 1,
        Modified = 2,
        Deleted = 3
     }
}
