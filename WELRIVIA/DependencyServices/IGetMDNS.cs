/*
 * Declares an asynchronous contract that returns local controllers as a read-only list of Zeroconf
 * hosts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zeroconf;

namespace WELRIVIA.DependencyServices
{
    public interface IGetMDNS
    {
        Task<IReadOnlyList<IZeroconfHost>> GetAvailableLocalControllers();
    }
}
