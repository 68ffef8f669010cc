/*
 * Declares the contract for linking documents to a record given by an integer id and a type
 * string. It builds on the shared id-keyed CRUD service for DocumentAssociation with its DTO
 * types.
 */
using AutoMapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using portal.Datas;
using portal.DTOs;
using portal.Models;
using Portal_SysaLor.API.Services;

namespace portal.Services {
    public interface IDocumentAssociationService
        : IBaseModelWithOnlyIdService<DocumentAssociation, DocumentAssociationDTO, DocumentAssociationCreateDTO, DocumentAssociationUpdateDTO> {
        /// <summary>
        /// Batch form: takes one entity and many document ids and returns a list of associations.
        /// Both category arguments are optional and default to null.
        /// </summary>
        Task<List<DocumentAssociation>> CreateAssociationsAsync(
            int entityId,
            string entityType,
            IEnumerable<int> documentIds,
            string? documentCategory = null,
            string? entityCategory = null
        );
        /// <summary>
        /// Single-document form with the same entity and category arguments, returning one
        /// association.
        /// </summary>
        Task<DocumentAssociation> CreateAssociationAsync(
            int entityId,
            string entityType,
            int documentId,
            string? documentCategory = null,
            string? entityCategory = null
        );
    }
}
