using System.Runtime.CompilerServices;

using Newtonsoft.Json;

using UnityEngine;
