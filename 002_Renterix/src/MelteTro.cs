/*
 * Declares an empty class in the Renterix namespace, holding no state or behavior.
 */
using UnityEngine;

namespace Renterix
{
    public class MelteTro
    {
    }
}
