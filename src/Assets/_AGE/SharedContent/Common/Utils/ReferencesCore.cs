using Newtonsoft.Json;

using UnityEngine;

namespace Age
{
}
