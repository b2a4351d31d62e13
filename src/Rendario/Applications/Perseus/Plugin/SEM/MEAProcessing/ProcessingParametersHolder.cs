/*
 * Bundles everything one tileset's processing needs: storage settings, tileset parameters, energy
 * information, processing options and a stack built from the given sub-stacks. The constructor
 * sets all of it except TileImage, which callers assign afterwards.
 */
using BraroTec.ProcessingService.TaskDefinitions.DataStructures;
using System.Collections.Generic;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures;
using Plugin.SEM.Infrastructure;


namespace Rendario.Applications.Perseus.Plugin.SEM.MEAProcessing
{
    public class ProcessingParametersHolder
    {
        public global::Plugin.SEM.Datastructures.ProcessingOptions TilesetProcessingOptions { get; private set; }
        public TilesetParameters TilesetParameters { get; private set; }
        public DataStorageSettings DataStorage { get; private set; }
        /// <summary>
        /// The constructor leaves this unset, so it stays null until a caller assigns it.
        /// </summary>
        public TileImageInfo TileImage { get; set; }
        public EnergyStackInfo TileEnergyInfo { get; private set; }
        public bool AmiraPrecomputeEnabled { get; }
        /// <summary>
        /// Settable within the assembly after construction, whereas AmiraPrecomputeEnabled is fixed
        /// at construction.
        /// </summary>
        public bool AmiraPrecomputeSuspended { get; internal set; }

        public Stack Stack { get; private set; }


        public ProcessingParametersHolder
            (DataStorageSettings dataStorage,
            TilesetParameters tilesetParameters,
            EnergyStackInfo energyInfo,
            global::Plugin.SEM.Datastructures.ProcessingOptions tilesetProcessingOptions,
            bool amiraPrecomputeSuspended,
            List<SubStack> subStacks)
        {
            // A new Stack is created, so later changes to the subStacks list do not add to or
            // remove from it.
            Stack = new Stack();
            Stack.AddRange(subStacks);
            TilesetProcessingOptions = tilesetProcessingOptions;
            TileEnergyInfo = energyInfo;
            TilesetParameters = tilesetParameters;
            DataStorage = dataStorage;
            // Taken from HybridLdm.On rather than a separate argument; if the options were filled
            // by FromProjectAndTilesetParameters, this is already false when the tileset was
            // suspended.
            AmiraPrecomputeEnabled = tilesetProcessingOptions.HybridLdm.On;
            AmiraPrecomputeSuspended = amiraPrecomputeSuspended;

        }
    }
}
