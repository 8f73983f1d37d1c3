/*
 * Declares the InitialSegmen service contract: SaveColumns takes an InitialSegmen and SaveHeader
 * takes an InitialFileNameHeader, and neither returns anything.
 */
using DORDANOR.Selridex.Model.Entities;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Class Initial Service Interface
    /// </summary>
    public interface IInitialSegmenService : IService<InitialSegmen>
    {
        void SaveColumns(InitialSegmen entity);

        void SaveHeader(InitialFileNameHeader fileNameHeader);
    }
}
