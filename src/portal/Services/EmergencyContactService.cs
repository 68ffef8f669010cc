/*
 * Stores, lists, updates and deletes employees' emergency contacts through the database context,
 * saving each write with one SaveChangesAsync call. Adding and updating both require the phone to
 * be 7 to 10 digits before the database is touched. A missing employee or contact surfaces as an
 * exception rather than a null result, so callers must handle KeyNotFoundException and
 * ArgumentException.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Models;
using System.Text.RegularExpressions;

namespace portal.Services
{
    public class EmergencyContactService : IEmergencyContactService
    {
        private readonly ApplicationDbContext _ctx;
        private readonly IMapper _mapper;

        public EmergencyContactService(ApplicationDbContext ctx, IMapper mapper)
        {
            _ctx = ctx;
            _mapper = mapper;
        }

        public async Task<List<EmergencyContactInfo>> GetAllEmergencyContactInfoByEmployeeId(int employeeId)
        {
            // Throws KeyNotFoundException for an unknown employee, while a known employee with no
            // contacts yields an empty list.
            var empCheck = await _ctx.Employees.FindAsync(employeeId) ?? throw new KeyNotFoundException("Employee not found");

            var contacts = await _ctx.EmergencyContactInfos
                .Where(ec => ec.EmployeeId == employeeId)
                .ToListAsync();

            return _mapper.Map<List<EmergencyContactInfo>>(contacts);
        }

        /// <summary>
        /// The phone pattern rejects blank values and any spaces, dashes or leading plus:
        /// "0912345678" (10 digits) passes, "091 234 5678" fails. An unknown EmployeeId is reported
        /// as ArgumentException, not KeyNotFoundException.
        /// </summary>
        public async Task<EmergencyContactInfo?> AddEmergencyContactInfo(CreateEmergencyContactInfoDTO dto)
        {
            // Validate phone number
            if (string.IsNullOrWhiteSpace(dto.Phone) || !Regex.IsMatch(dto.Phone, @"^\d{7,10}$"))
                throw new ArgumentException("Phone number must be numeric and contain 7 to 10 digits.");

            var isEmployeeExist = await _ctx.Employees.AnyAsync(e => e.Id == dto.EmployeeId);
            if (!isEmployeeExist)
                throw new ArgumentException("Employee not exist.");

            var emergencyContact = _mapper.Map<EmergencyContactInfo>(dto);

            _ctx.EmergencyContactInfos.Add(emergencyContact);
            await _ctx.SaveChangesAsync();

            return emergencyContact;
        }

        public async Task<EmergencyContactInfo?> UpdateEmergencyContactInfo(int id, UpdateEmergencyContactInfoDTO dto)
        {
            // Validate phone number
            if (string.IsNullOrWhiteSpace(dto.Phone) || !Regex.IsMatch(dto.Phone, @"^\d{7,10}$"))
                throw new ArgumentException("phone number must be numeric and contain 7 to 10 digits.");

            // The id is cast to long because FindAsync needs the argument type to match the key
            // type. Mapping then copies the DTO onto the tracked entity, so SaveChangesAsync
            // writes the changed columns.
            var existingContact = await _ctx.EmergencyContactInfos.FindAsync((long)id) ?? throw new KeyNotFoundException("Emergency contact not found");

            // Map DTO to existing entity
            _mapper.Map(dto, existingContact);

            await _ctx.SaveChangesAsync();

            return existingContact;
        }
        public async Task<EmergencyContactInfo?> DeleteEmergencyContactInfoAsync(int id)
        {
            // The copy is built before Remove so the caller gets a separate, untracked object
            // holding the deleted contact's values.
            var contact = await _ctx.EmergencyContactInfos.FindAsync((long)id) ?? throw new KeyNotFoundException("Emergency contact not found");

            // Tạo bản sao của contact trước khi xóa
            var deletedContact = new EmergencyContactInfo
            {
                Id = contact.Id,
                EmployeeId = contact.EmployeeId,
                Name = contact.Name,
                Phone = contact.Phone,
                Relationship = contact.Relationship,
                CurrentAddress = contact.CurrentAddress
            };

            _ctx.EmergencyContactInfos.Remove(contact);

            await _ctx.SaveChangesAsync();

            return deletedContact;
        }
    }
}
