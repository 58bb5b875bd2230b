/*
 * Turns flat parcel rows (PackingClientModel) into view models. GetClientDeliveryList groups a
 * delivery's Colli by Key, giving one DeliveryClientViewModel per key. Each group's first row
 * becomes the client, and every row of the group is mapped through GetPackagingModel into a
 * PackingViewModel. Null input gives null rather than an empty list.
 */
using GalvaTia.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GalvaTia.Models
{
    
    public static class ModelsExtensions
    {
        public static List<DeliveryClientViewModel> GetClientDeliveryList(this DeliveryModel delivery)
        {
            // A null delivery or a null or empty Colli gives null, so callers must check for null
            // rather than for an empty list.
            if (delivery == null || delivery.Colli == null || delivery.Colli.Count == 0)
                return null;

            // For example, rows with keys A, A, B give two view models: A with two packings and B
            // with one. Groups keep the order in which each key first appears.
            var grDelivery = delivery.Colli.GroupBy(d => d.Key)
                           .Select(g => new DeliveryClientViewModel
                           {
                               Client = g.First().GetClientModel(),
                               PackingList = new ObservableCollection<PackingViewModel>(g.ToList().GetPackingBaseList())
                           });


            return grDelivery?.ToList();
        }



        public static List<PackingViewModel> GetPackingBaseList(this List<PackingClientModel> packaging)
        {
            if (packaging == null)
                return null;

            return packaging.Select(p => p.GetPackagingModel()).ToList();
        }

        public static List<ClientModel> GetClientList(this List<PackingClientModel> packaging)
        {
            if (packaging == null)
                return null;

            return packaging.Select(p => p.GetClientModel()).ToList();
        }

        /// <summary>
        /// A null packing throws when its members are read. An agent is created when either the
        /// name or the phone is non-blank: name "" with phone "123" still gives an AgentModel,
        /// while both blank gives null.
        /// </summary>
        public static PackingViewModel GetPackagingModel(this PackingClientModel packing)
        {
            return new PackingViewModel
            {
                CodiceCollo = packing.CodiceCollo,
                NumeroRiga = packing.NumeroRiga,
                OrarioConsegna = packing.OrarioConsegna,
                RifDocumento = packing.RifDocumento,
                TipoDocumento = packing.TipoDocumento,
                Agente = !string.IsNullOrWhiteSpace(packing.Agente) || !string.IsNullOrWhiteSpace(packing.TelAgente) ? new AgentModel(packing.Agente, packing.TelAgente) : null,
                Note = packing.Note
            };
        }
    }
}
