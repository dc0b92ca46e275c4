/*
 * Loads Worldox files exactly as local files and adds no behaviour of its own.
 */
using Lornetec.Dms.Local;

namespace Lornetec.Dms.Worldox;

public class WorldoxInputFileLoader() : LocalInputFileLoader();
